/*
 * Builds the statistics page and draws library statistics as either a pie chart or a stacked
 * column chart. Load fills the level combo box and wires six buttons to handler objects. Each
 * handler calls a Button...Click method, which picks a query object and passes it to LoadChart or
 * LoadColumnChart. Those loaders read the level and library, navigate to a freshly loaded chart
 * page, then start an F# async job. The job runs the query through GetResults, reshapes the rows,
 * switches to ApplicationState.UiContext and fills the chart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using ZenraNia.Common;
using ZenraNia.UI;
using ZenraNia.Libraries;
using Level = ZenraNia.Common.Levels.Level;

namespace ZenraNia.UI.Controllers
{
    public static partial class StatisticsMain
    {

        /// <summary>
        /// Shows a stacked column chart for the selected level. The grid, library and level are
        /// fixed when the button is clicked, and the query runs later inside LoadColumnChartWork.
        /// The type parameters tie the query's row type to its parts: a is the sequence the query
        /// returns, b is the first tuple item of each row and c is the second.
        /// </summary>
        internal static void LoadColumnChart<a, b, c>(Window window, Grid panel, string title, string key, bool shouldAverage, FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn) where a : IEnumerable<Tuple<b, c>>
        {
            // A new page and chart are loaded on every call, so repeated clicks never share series
            // with an earlier chart.
            Grid page = (Grid)XAML.LoadXaml("StackedColumnChart.xaml");

            var chart = (Chart)XAML.FindControl("chart", page);
            var libraryName = ApplicationState.GetSelectedLibraryName(window);
            var lib = ApplicationState.GetMediaLibrary(window);
            // The level is read once here and captured by the async work, so changing the combo
            // box later has no effect on a chart that is already loading.
            var level = GetStatisticsLevel(panel);

            // The navigation key combines library, chart key and level, so each of these
            // combinations gets its own key string.
            ZenraNia.UI.Navigation.Navigate("chart:" + libraryName + ":" + key + ":" + Levels.LevelAsString(level), page, window);

            chart.Title = title + " by " + Levels.LevelAsString(level);
            chart.LegendTitle = Levels.LevelAsString(level);

            // Delay wraps the work so that nothing runs until Start. Passing null as the
            // cancellation token is F#'s None, so the default token is used. Async.Start runs the
            // work on the thread pool, which keeps the query off the UI thread.
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            FSharpAsync<Unit> async = builder.Delay<Unit>(new StatisticsMain.LoadColumnChartWork<a, c, b>(fn, page, chart, lib, level, builder));
            FSharpAsync.Start(async, null);
        }

        /// <summary>
        /// Shows a pie chart for the selected level, using the same steps as LoadColumnChart with a
        /// different page. Unlike the column chart, shouldAverage is handed on to LoadChartWork,
        /// and from there to the query.
        /// </summary>
        internal static void LoadChart<a, b, c>(Window window, Grid panel, string title, string key, bool shouldAverage,
            FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn) where a : IEnumerable<Tuple<b, c>>
        {
            // Chart.xaml must contain a control named chart, and that chart must hold a pie series
            // named ChartSeries, which ShowPieChart looks up later.
            Grid page = (Grid)XAML.LoadXaml("Chart.xaml");

            var chart = (Chart)XAML.FindControl("chart", page);
            var libraryName = ApplicationState.GetSelectedLibraryName(window);
            var lib = ApplicationState.GetMediaLibrary(window);
            var level = GetStatisticsLevel(panel);

            ZenraNia.UI.Navigation.Navigate("chart:" + libraryName + ":" + key + ":" + Levels.LevelAsString(level), page, window);

            chart.Title = title + " by " + Levels.LevelAsString(level);
            chart.LegendTitle = Levels.LevelAsString(level);

            // The same builder is stored in the work object, so the later Bind and Zero come from
            // the builder that created the computation.
            FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            FSharpAsync<Unit> async = builder.Delay<Unit>(new StatisticsMain.LoadChartWork<a, b, c>(shouldAverage,
                fn, page, chart, lib, level, builder));
            FSharpAsync.Start(async, null);
        }

        /// <summary>
        /// The Level held in the Tag of the selected statistics level.
        /// </summary>
        internal static Level GetStatisticsLevel(Grid panel)
        {
            // Requires a selected item whose Tag holds a Level. With no selection, SelectedItem is
            // null and reading Tag throws. Load prevents this by setting SelectedIndex to 0.
            return (Level)((ComboBoxItem)((ComboBox)XAML.FindControl("ComboStatisticsLevels", panel)).SelectedItem).Tag;
        }

        /// <summary>
        /// Applies the query to the library, level and averaging, then to the selected genres,
        /// artists and albums.
        /// </summary>
        internal static R GetResults<T1, T2, T3, R>(FSharpFunc<T1, FSharpFunc<T2, FSharpFunc<T3, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, R>>>>>> fn,
            T1 lib, T2 level, T3 shouldAverage)
        {
            // The query is applied one argument at a time, in this order: library, level,
            // averaging flag, genre, artist, then album selections. For the query classes below,
            // the first five calls partially apply their five-argument Invoke. The last call runs
            // the returned closure with the album list. Selections are read when this runs, which
            // is on the async job, not at click time.
            return fn.Invoke(lib).Invoke(level).Invoke(shouldAverage).Invoke(ApplicationState.GenreSelectionManager.GetQueryItems())
                .Invoke(ApplicationState.ArtistSelectionManager.GetQueryItems()).Invoke(ApplicationState.AlbumSelectionManager.GetQueryItems());
        }

        /// <summary>
        /// One series definition for the key, its counts (category, count) the items.
        /// </summary>
        internal static void AddSeriesDefinition<T>(StackedColumnSeries series, T key, IEnumerable counts)
        {
            // Each item is a (category, count) tuple, so Item1 gives the column position and Item2
            // the stacked height. The series title is the group key.
            series.SeriesDefinitions.Add(new SeriesDefinition { Title = key, ItemsSource = counts, IndependentValuePath = "Item1", DependentValuePath = "Item2" });
        }

        internal static void ButtonTotalDurationsClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // Every pie chart button uses rows of ((string, string), double). Total durations run
            // with averaging off.
            LoadChart<IEnumerable<Tuple<Tuple<string, string>, double>>, Tuple<string, string>, double>(
                window, panel, "Total Durations", "totalDurations", false,
                new StatisticsMain.TotalDurationsQuery());
        }

        internal static void ButtonAverageDurationsClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // Uses the same Analytics.GetDurations call as total durations. The only difference is
            // that averaging is on.
            LoadChart<IEnumerable<Tuple<Tuple<string, string>, double>>, Tuple<string, string>, double>(
                window, panel, "Average Durations", "averageDurations", true,
                new StatisticsMain.AverageDurationsQuery());
        }

        internal static void ButtonTotalPlaycountsClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // Total playcounts run with averaging off.
            LoadChart<IEnumerable<Tuple<Tuple<string, string>, double>>, Tuple<string, string>, double>(
                window, panel, "Total Playcounts", "totalPlaycounts", false,
                new StatisticsMain.TotalPlaycountsQuery());
        }

        internal static void ButtonAveragePlaycountsClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // Uses the same Analytics.GetPlaycounts call as total playcounts, with averaging on.
            LoadChart<IEnumerable<Tuple<Tuple<string, string>, double>>, Tuple<string, string>, double>(
                window, panel, "Average Playcounts", "averagePlaycounts", true,
                new StatisticsMain.AveragePlaycountsQuery());
        }

        internal static void ButtonTotalSongCountsClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // Song counts run with averaging off.
            LoadChart<IEnumerable<Tuple<Tuple<string, string>, double>>, Tuple<string, string>, double>(
                window, panel, "Total Song Counts", "totalSongcounts", false,
                new StatisticsMain.SongCountsQuery());
        }

        internal static void ButtonYearClick(Grid panel, Window window, RoutedEventArgs args)
        {
            // The only column chart button. Its rows are (string, int) pairs, which
            // LoadColumnChartWork groups and counts.
            LoadColumnChart<IEnumerable<Tuple<string, int>>, string, int>(window, panel,
                "Release Years", "releaseYears", shouldAverage: true,
                fn: new StatisticsMain.YearsQuery());
        }

        /// <summary>
        /// Loads the statistics page, fills the level choices and binds the buttons. The page
        /// loaded here is the panel that every handler later passes on, so GetStatisticsLevel finds
        /// ComboStatisticsLevels on it.
        /// </summary>
        internal static void Load(Window window)
        {
            Grid page = (Grid)XAML.LoadXaml("StatisticsMain.xaml");

            ZenraNia.UI.Navigation.Navigate("StatisticsMain", page, window);

            // Each item shows a label and keeps its Level in Tag, because GetStatisticsLevel reads
            // the Tag, not the text.
            var comboStatisticsLevels = (ComboBox)XAML.FindControl("ComboStatisticsLevels", page);
            var genreItem = new ComboBoxItem();
            genreItem.Content = "Genre";
            genreItem.Tag = Level.Genre;
            comboStatisticsLevels.Items.Add(genreItem);
            var artistItem = new ComboBoxItem();
            artistItem.Content = "Artist";
            artistItem.Tag = Level.Artist;
            comboStatisticsLevels.Items.Add(artistItem);
            var albumItem = new ComboBoxItem();
            albumItem.Content = "Album";
            albumItem.Tag = Level.Album;
            comboStatisticsLevels.Items.Add(albumItem);
            var trackItem = new ComboBoxItem();
            trackItem.Content = "Track";
            trackItem.Tag = Level.Track;
            comboStatisticsLevels.Items.Add(trackItem);
            // Selecting the first item (Genre) makes sure a selection always exists before any
            // button can be clicked.
            comboStatisticsLevels.SelectedIndex = 0;

            // Each handler keeps the page and window, so a click needs nothing else to start a
            // chart.
            XAML.AddButtonClick("ButtonTotalDurations", page, 
                new StatisticsMain.TotalDurationsClickHandler(page, window));
            XAML.AddButtonClick("ButtonAverageDurations", page,
                new StatisticsMain.AverageDurationsClickHandler(page, window));
            XAML.AddButtonClick("ButtonTotalPlaycounts", page,
                new StatisticsMain.TotalPlaycountsClickHandler(page, window));
            XAML.AddButtonClick("ButtonAveragePlaycounts", page,
                new StatisticsMain.AveragePlaycountsClickHandler(page, window));
            XAML.AddButtonClick("ButtonTotalSongCounts", page,
                new StatisticsMain.TotalSongCountsClickHandler(page, window));
            XAML.AddButtonClick("ButtonYear", page,
                new StatisticsMain.YearClickHandler(page, window));
        }

        /// <summary>
        /// Turns a (key, category) row into the category that LoadColumnChartWork sorts and
        /// deduplicates to form the columns. The result comes from Util.GetValue on both parts of
        /// the row.
        /// </summary>
        [Serializable]
        internal class CategorySelector<c, b> : FSharpFunc<Tuple<b, c>, c>
        {
            internal CategorySelector() { }

            public override c Invoke(Tuple<b, c> tupledArg)
            {
                b key = tupledArg.Item1;
                c category = tupledArg.Item2;
                return Util.GetValue(key, category);
            }
        }

        /// <summary>
        /// Used with CountBy inside GroupCategoryCounts to pick the value rows are counted by. It
        /// computes the same Util.GetValue result as CategorySelector, so the counts line up with
        /// the column categories.
        /// </summary>
        [Serializable]
        internal class CountCategorySelector<c, b> : FSharpFunc<Tuple<b, c>, c>
        {
            internal CountCategorySelector() { }

            public override c Invoke(Tuple<b, c> tupledArg)
            {
                b key = tupledArg.Item1;
                c category = tupledArg.Item2;
                return Util.GetValue(key, category);
            }
        }

        /// <summary>
        /// Predicate that matches a (category, count) pair against one stored category. It uses F#
        /// generic equality, so strings and tuples compare by value, not by reference.
        /// </summary>
        [Serializable]
        internal class CountKeyMatches<T0> : FSharpFunc<Tuple<T0, int>, bool>
        {
            /// <summary>
            /// The category that this predicate searches for.
            /// </summary>
            public T0 category;

            internal CountKeyMatches(T0 category)
            {
                this.category = category;
            }

            public override bool Invoke(Tuple<T0, int> tupledArg)
            {
                T0 key = tupledArg.Item1;
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(key, category);
            }
        }

        /// <summary>
        /// Maps a category to its (category, count) pair from the cached counts. Categories that
        /// never occur get a count of zero.
        /// </summary>
        internal class CategoryCountLookup<c> : FSharpFunc<c, Tuple<c, int>>
        {
            /// <summary>
            /// Counts for a single group, cached by GroupCategoryCounts, so each lookup scans them
            /// again without recomputing.
            /// </summary>
            public IEnumerable<Tuple<c, int>> counts;

            internal CategoryCountLookup(IEnumerable<Tuple<c, int>> counts)
            {
                this.counts = counts;
            }

            /// <summary>
            /// This is a linear search, so building the counts for one group costs about categories
            /// × distinct counts comparisons.
            /// </summary>
            public override Tuple<c, int> Invoke(c category)
            {
                FSharpOption<Tuple<c, int>> found = SeqModule.TryFind<Tuple<c, int>>(
                    new StatisticsMain.CountKeyMatches<c>(category), counts);
                // F# represents None as null, so a null here means the category has no rows in
                // this group.
                if (found == null)
                {
                    // Filling in zero keeps every series the same length, with one point per
                    // column in the same sorted order.
                    return Tuple.Create<c, int>(category, 0);
                }
                return Tuple.Create<c, int>(category, found.Value.Item2);
            }
        }

        /// <summary>
        /// Turns one group of rows into its key and a list of counts covering every column
        /// category. For example, with categories [1999; 2001] and rows whose categories are 1999,
        /// 1999 and 2001, the list is [(1999,2); (2001,1)]. If the rows only had 1999, it would be
        /// [(1999,2); (2001,0)].
        /// </summary>
        internal class GroupCategoryCounts<c, b> : FSharpFunc<Tuple<b, IEnumerable<Tuple<b, c>>>, Tuple<b, FSharpList<Tuple<c, int>>>>
        {
            /// <summary>
            /// The sorted, distinct categories from all results. This list sets the order of points
            /// in every series.
            /// </summary>
            public IEnumerable<c> categories;

            internal GroupCategoryCounts(IEnumerable<c> categories)
            {
                this.categories = categories;
            }

            public override Tuple<b, FSharpList<Tuple<c, int>>> Invoke(Tuple<b, IEnumerable<Tuple<b, c>>> tupledArg)
            {
                b key = tupledArg.Item1;
                IEnumerable<Tuple<b, c>> rows = tupledArg.Item2;
                // Cached because CategoryCountLookup searches these counts once for each category.
                IEnumerable<Tuple<c, int>> counts = SeqModule.Cache<Tuple<c, int>>(SeqModule.CountBy<Tuple<b, c>, c>(
                    new StatisticsMain.CountCategorySelector<c, b>(), rows));
                // ToList forces the counting right away, while still off the UI thread, rather
                // than leaving a lazy sequence for the chart to enumerate.
                FSharpList<Tuple<c, int>> categoryCounts = SeqModule.ToList<Tuple<c, int>>(SeqModule.Map<c, Tuple<c, int>>(
                    new StatisticsMain.CategoryCountLookup<c>(counts), categories));
                return Tuple.Create<b, FSharpList<Tuple<c, int>>>(key, categoryCounts);
            }
        }

        /// <summary>
        /// Picks the grouping key for each row. Each group later becomes one series definition,
        /// titled with this key.
        /// </summary>
        [Serializable]
        internal class GroupKeySelector<c, b> : FSharpFunc<Tuple<b, c>, b>
        {
            internal GroupKeySelector() { }

            public override b Invoke(Tuple<b, c> tupledArg)
            {
                b key = tupledArg.Item1;
                c category = tupledArg.Item2;
                return Util.GetKey(key, category);
            }
        }

        /// <summary>
        /// Adds one series definition to the shared stacked series for each grouped result.
        /// </summary>
        internal class AddSeriesAction<c, b> : FSharpFunc<Tuple<b, FSharpList<Tuple<c, int>>>, Unit>
        {
            /// <summary>
            /// The single series that collects every definition before it is added to the chart.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public StackedColumnSeries defnSeries;

            internal AddSeriesAction(StackedColumnSeries defnSeries)
            {
                this.defnSeries = defnSeries;
            }

            public override Unit Invoke(Tuple<b, FSharpList<Tuple<c, int>>> tupledArg)
            {
                b key = tupledArg.Item1;
                FSharpList<Tuple<c, int>> value = tupledArg.Item2;
                StatisticsMain.AddSeriesDefinition<b>(defnSeries, key, value);
                // F# represents unit as null, so returning null ends the action.
                return null;
            }
        }

        /// <summary>
        /// Runs on the UI context after the switch in LoadColumnChartWork. It builds the stacked
        /// series from the grouped counts, adds it to the chart and then passes the element name
        /// LoadingAnimation to CollapseUiElement.
        /// </summary>
        internal class ShowColumnChart<c, b> : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Grid page;
            public Chart chart;
            public FSharpAsyncBuilder builder;
            /// <summary>
            /// One entry per group: the group key and its per-category counts, in the order of the
            /// shared categories.
            /// </summary>
            public FSharpList<Tuple<b, FSharpList<Tuple<c, int>>>> actualResults;

            internal ShowColumnChart(Grid page, Chart chart, FSharpAsyncBuilder builder, FSharpList<Tuple<b, FSharpList<Tuple<c, int>>>> actualResults)
            {
                this.page = page;
                this.chart = chart;
                this.builder = builder;
                this.actualResults = actualResults;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // All groups go into this one StackedColumnSeries, each as its own definition, so
                // their counts stack within each category column.
                StackedColumnSeries defnSeries = new StackedColumnSeries();
                SeqModule.Iterate<Tuple<b, FSharpList<Tuple<c, int>>>>(new StatisticsMain.AddSeriesAction<c, b>(defnSeries), actualResults);

                // The series is added only after every definition is in place, so the chart
                // receives it complete.
                chart.Series.Add(defnSeries);

                // The loading element is collapsed only after the data is in the chart.
                XAML.CollapseUiElement("LoadingAnimation", page);

                // Zero is the empty async result that completes the computation.
                return this.builder.Zero();
            }
        }

        /// <summary>
        /// Background part of the column chart. It runs the query, finds the column categories,
        /// groups rows by key and counts each category per group, then moves to the UI context to
        /// draw.
        /// </summary>
        internal class LoadColumnChartWork<a, c, b> : FSharpFunc<Unit, FSharpAsync<Unit>> where a : IEnumerable<Tuple<b, c>>
        {
            public FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<
                FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn;
            public Grid page;
            public Chart chart;
            public ILibrary lib;
            public Level level;
            public FSharpAsyncBuilder builder;

            internal LoadColumnChartWork(FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<
                FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn,
                Grid page, Chart chart, ILibrary lib, Level level, FSharpAsyncBuilder builder)
            {
                this.fn = fn;
                this.page = page;
                this.chart = chart;
                this.lib = lib;
                this.level = level;
                this.builder = builder;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // Cached because results are enumerated twice, once for the categories and once
                // for the grouping, so the query runs only once.
                IEnumerable<Tuple<b, c>> results = SeqModule.Cache<Tuple<b, c>>(StatisticsMain.GetResults<ILibrary, Level, bool, a>(fn, lib, level, false));
                // If the category selector yields 2001, 1999 and 2001, this gives [1999; 2001]:
                // duplicates are removed first, then the rest are sorted in ascending order.
                IEnumerable<c> categories = SeqModule.Cache<c>(SeqModule.Sort<c>(SeqModule.Distinct<c>(
                    SeqModule.Map<Tuple<b, c>, c>(new StatisticsMain.CategorySelector<c, b>(), results))));
                // GroupBy keeps each group's rows with its key. GroupCategoryCounts turns each
                // group into counts aligned with the categories, and ToList materializes all of
                // this before the context switch.
                FSharpList<Tuple<b, FSharpList<Tuple<c, int>>>> grouped = SeqModule.ToList<Tuple<b, FSharpList<Tuple<c, int>>>>(
                    SeqModule.Map<Tuple<b, IEnumerable<Tuple<b, c>>>, Tuple<b, FSharpList<Tuple<c, int>>>>(
                        new StatisticsMain.GroupCategoryCounts<c, b>(categories), SeqModule.GroupBy<Tuple<b, c>, b>(
                            new StatisticsMain.GroupKeySelector<c, b>(), results)));
                // SwitchToContext moves the rest of the computation onto
                // ApplicationState.UiContext, because WPF controls may only be changed on the
                // thread that owns them.
                return this.builder.Bind<Unit, Unit>(FSharpAsync.SwitchToContext(ApplicationState.UiContext), 
                    new StatisticsMain.ShowColumnChart<c, b>(page, chart, this.builder, grouped));
            }
        }

        /// <summary>
        /// Picks the sort value for each pie chart row, computed by Util.GetValue from both parts
        /// of the row.
        /// </summary>
        [Serializable]
        internal class SortValueSelector<b, c> : FSharpFunc<Tuple<b, c>, c>
        {
            internal SortValueSelector() { }

            public override c Invoke(Tuple<b, c> tupledArg)
            {
                b key = tupledArg.Item1;
                c value = tupledArg.Item2;
                return Util.GetValue(key, value);
            }
        }

        /// <summary>
        /// Runs on the UI context after LoadChartWork switches to it. It hands the sorted rows to
        /// the pie series and collapses the loading element.
        /// </summary>
        internal class ShowPieChart<b, c> : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Grid page;
            public Chart chart;
            public FSharpAsyncBuilder builder;
            public FSharpList<Tuple<b, c>> results;

            internal ShowPieChart(Grid page, Chart chart, FSharpAsyncBuilder builder, FSharpList<Tuple<b, c>> results)
            {
                this.page = page;
                this.chart = chart;
                this.builder = builder;
                this.results = results;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                // The pie series is found by name inside the chart, so Chart.xaml must provide a
                // control called ChartSeries.
                PieSeries series = (PieSeries)XAML.FindControl("ChartSeries", chart);
                XAML.SetPieChartItemSource(results, series);
                XAML.CollapseUiElement("LoadingAnimation", page);

                return this.builder.Zero();
            }
        }

        /// <summary>
        /// Background part of the pie chart. It runs the query with the caller's averaging flag,
        /// sorts the rows from largest to smallest value and then switches to the UI context.
        /// </summary>
        internal class LoadChartWork<a, b, c> : FSharpFunc<Unit, FSharpAsync<Unit>> where a : IEnumerable<Tuple<b, c>>
        {
            /// <summary>
            /// Passed as the third argument of the query, which is the only thing that separates
            /// the total and average buttons.
            /// </summary>
            public bool shouldAverage;
            public FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<
            FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn;
            public Grid page;
            public Chart chart;
            public ILibrary lib;
            public Level level;
            public FSharpAsyncBuilder builder;

            internal LoadChartWork(bool shouldAverage, FSharpFunc<ILibrary, FSharpFunc<Level, FSharpFunc<bool, FSharpFunc<
            FSharpList<string>, FSharpFunc<FSharpList<string>, FSharpFunc<FSharpList<string>, a>>>>>> fn,
                Grid page, Chart chart, ILibrary lib, Level level, FSharpAsyncBuilder builder)
            {
                this.shouldAverage = shouldAverage;
                this.fn = fn;
                this.page = page;
                this.chart = chart;
                this.lib = lib;
                this.level = level;
                this.builder = builder;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                IEnumerable<Tuple<b, c>> results = StatisticsMain.GetResults<ILibrary, Level, bool, a>(fn, lib, level, shouldAverage);
                // SortBy sorts in ascending order and Reverse flips the list. For example, values
                // 3, 10 and 5 become 3, 5, 10 and then 10, 5, 3. Because SortBy is stable, rows
                // with equal values end up in the reverse of their original order.
                FSharpList<Tuple<b, c>> sortedResults = ListModule.Reverse<Tuple<b, c>>(SeqModule.ToList<Tuple<b, c>>(SeqModule.SortBy<Tuple<b, c>, c>(new StatisticsMain.SortValueSelector<b, c>(), results)));

                // Same switch as in the column chart. Everything that touches the chart happens in
                // ShowPieChart, after the switch.
                return this.builder.Bind<Unit, Unit>(FSharpAsync.SwitchToContext(ApplicationState.UiContext), 
                    new StatisticsMain.ShowPieChart<b, c>(page, chart, this.builder, sortedResults));
            }
        }

        /// <summary>
        /// Curried query for durations. Its five-argument Invoke captures library, level, flag,
        /// genres and artists, and returns a closure that waits for the album selection.
        /// </summary>
        [Serializable]
        internal class TotalDurationsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>>
        {
            internal TotalDurationsQuery() { }

            /// <summary>
            /// Partial application through GetResults ends up here after the artist list is
            /// supplied. The album list is applied to the returned object.
            /// </summary>
            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.TotalDurationsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the first five query arguments until the album list arrives, then calls Analytics.
        /// </summary>
        [Serializable]
        internal class TotalDurationsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>
        {
            public StatisticsMain.TotalDurationsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal TotalDurationsByAlbums(StatisticsMain.TotalDurationsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres,
                FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<Tuple<string, string>, double>> Invoke(FSharpList<string> albums)
            {
                // All six arguments go to Analytics.GetDurations unchanged. Whether values are
                // totals or averages depends only on shouldAverage.
                return Analytics.GetDurations(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Same shape as TotalDurationsQuery. It is paired with the average durations button, which
        /// passes averaging on.
        /// </summary>
        [Serializable]
        internal class AverageDurationsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>>
        {
            internal AverageDurationsQuery() { }

            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.AverageDurationsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the captured arguments for the average durations query until the album list is
        /// applied.
        /// </summary>
        [Serializable]
        internal class AverageDurationsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>
        {
            public StatisticsMain.AverageDurationsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal AverageDurationsByAlbums(StatisticsMain.AverageDurationsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres,
                FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<Tuple<string, string>, double>> Invoke(FSharpList<string> albums)
            {
                // Same call as TotalDurationsByAlbums. The averaging flag comes from
                // ButtonAverageDurationsClick, which sets it to true.
                return Analytics.GetDurations(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Curried query for playcounts, built the same way as the duration queries.
        /// </summary>
        [Serializable]
        internal class TotalPlaycountsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>>
        {
            internal TotalPlaycountsQuery() { }

            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.TotalPlaycountsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the captured arguments for total playcounts until the album list is applied.
        /// </summary>
        [Serializable]
        internal class TotalPlaycountsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>
        {
            public StatisticsMain.TotalPlaycountsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal TotalPlaycountsByAlbums(StatisticsMain.TotalPlaycountsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres,
                FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<Tuple<string, string>, double>> Invoke(FSharpList<string> albums)
            {
                // All arguments go to Analytics.GetPlaycounts. The total playcounts button
                // supplies false for averaging.
                return Analytics.GetPlaycounts(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Curried query for the average playcounts button. It has the same shape as
        /// TotalPlaycountsQuery.
        /// </summary>
        [Serializable]
        internal class AveragePlaycountsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>>
        {
            internal AveragePlaycountsQuery() { }

            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.AveragePlaycountsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the captured arguments for average playcounts until the album list is applied.
        /// </summary>
        [Serializable]
        internal class AveragePlaycountsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>
        {
            public StatisticsMain.AveragePlaycountsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal AveragePlaycountsByAlbums(StatisticsMain.AveragePlaycountsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres,
                FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<Tuple<string, string>, double>> Invoke(FSharpList<string> albums)
            {
                // Same Analytics.GetPlaycounts call, reached with averaging set to true by its
                // button.
                return Analytics.GetPlaycounts(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Curried query for song counts, with the same five-then-one argument shape.
        /// </summary>
        [Serializable]
        internal class SongCountsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>>
        {
            internal SongCountsQuery() { }

            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.SongCountsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the captured arguments for song counts until the album list is applied.
        /// </summary>
        [Serializable]
        internal class SongCountsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<Tuple<string, string>, double>>>
        {
            public StatisticsMain.SongCountsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal SongCountsByAlbums(StatisticsMain.SongCountsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres,
                FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<Tuple<string, string>, double>> Invoke(FSharpList<string> albums)
            {
                // All arguments go to Analytics.GetSongCounts, with averaging off as set by the
                // button.
                return Analytics.GetSongCounts(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Curried query for release years. Its rows are (string, int) pairs rather than the
        /// ((string, string), double) rows of the pie chart queries.
        /// </summary>
        [Serializable]
        internal class YearsQuery : OptimizedClosures.FSharpFunc<ILibrary, Level, bool, FSharpList<string>, FSharpList<string>, FSharpFunc<FSharpList<string>, IEnumerable<Tuple<string, int>>>>
        {
            internal YearsQuery() { }

            public override FSharpFunc<FSharpList<string>, IEnumerable<Tuple<string, int>>> 
                Invoke(ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                return new StatisticsMain.YearsByAlbums(this, lib, level, shouldAverage, genres, artists);
            }
        }

        /// <summary>
        /// Holds the captured arguments for the years query until the album list is applied.
        /// </summary>
        [Serializable]
        internal class YearsByAlbums : FSharpFunc<FSharpList<string>, IEnumerable<Tuple<string, int>>>
        {
            public StatisticsMain.YearsQuery parent;
            public ILibrary lib;
            public Level level;
            public bool shouldAverage;
            public FSharpList<string> genres;
            public FSharpList<string> artists;

            [DebuggerNonUserCode]
            internal YearsByAlbums(StatisticsMain.YearsQuery parent, ILibrary lib, Level level, bool shouldAverage, FSharpList<string> genres, FSharpList<string> artists)
            {
                this.parent = parent;
                this.lib = lib;
                this.level = level;
                this.shouldAverage = shouldAverage;
                this.genres = genres;
                this.artists = artists;
            }

            [DebuggerNonUserCode]
            public override IEnumerable<Tuple<string, int>> Invoke(FSharpList<string> albums)
            {
                // GetYears receives an explicit bool type argument and the same six arguments as
                // the other queries.
                return Analytics.GetYears<bool>(lib, level, shouldAverage, genres, artists, albums);
            }
        }

        /// <summary>
        /// Click handler built by Load. It keeps the statistics page and window so that a click can
        /// call ButtonTotalDurationsClick.
        /// </summary>
        internal class TotalDurationsClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal TotalDurationsClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // The page kept by this handler is passed as the panel, so the level is read from
                // the combo box that Load filled.
                StatisticsMain.ButtonTotalDurationsClick(panel, window, args);
                // null is F#'s unit value, returned once the chart load has been started.
                return null;
            }
        }

        /// <summary>
        /// Click handler that calls ButtonAverageDurationsClick with the stored page and window.
        /// </summary>
        internal class AverageDurationsClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal AverageDurationsClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // The routed event arguments are passed along unchanged.
                StatisticsMain.ButtonAverageDurationsClick(panel, window, args);
                return null;
            }
        }

        /// <summary>
        /// Click handler that calls ButtonTotalPlaycountsClick with the stored page and window.
        /// </summary>
        internal class TotalPlaycountsClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal TotalPlaycountsClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // Starts the load and returns at once, since the work continues on the async job.
                StatisticsMain.ButtonTotalPlaycountsClick(panel, window, args);
                return null;
            }
        }

        /// <summary>
        /// Click handler that calls ButtonAveragePlaycountsClick with the stored page and window.
        /// </summary>
        internal class AveragePlaycountsClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal AveragePlaycountsClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // Passes the stored page as the panel, so the level is read from that page's combo
                // box.
                StatisticsMain.ButtonAveragePlaycountsClick(panel, window, args);
                return null;
            }
        }

        /// <summary>
        /// Click handler that calls ButtonTotalSongCountsClick with the stored page and window.
        /// </summary>
        internal class TotalSongCountsClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal TotalSongCountsClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // Passes the stored page as the panel, so the level is read from that page's combo
                // box.
                StatisticsMain.ButtonTotalSongCountsClick(panel, window, args);
                return null;
            }
        }

        /// <summary>
        /// Click handler that calls ButtonYearClick, the only handler that leads to the column
        /// chart.
        /// </summary>
        internal class YearClickHandler : FSharpFunc<RoutedEventArgs, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Grid panel;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Window window;

            internal YearClickHandler(Grid panel, Window window)
            {
                this.panel = panel;
                this.window = window;
            }

            public override Unit Invoke(RoutedEventArgs args)
            {
                // Starts the column chart load with the stored page as the panel.
                StatisticsMain.ButtonYearClick(panel, window, args);
                return null;
            }
        }
    }
}
