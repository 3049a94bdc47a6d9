/*
 * Builds the user page: it loads the layout, finds three recommendation panels, and starts an
 * async job that computes artist recommendations off the UI thread. The job then switches to the
 * UI context and fills each panel with clickable artist labels. Navigation happens right after the
 * job starts, so the panels fill in later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;

using System.Windows;
using System.Windows.Controls;

using ZenraNia;
using ZenraNia.Libraries;

namespace ZenraNia.UI.Controllers
{
  public static class User
  {
    internal static Label MakeArtistLabel(Window window, string name, int count)
    {
      Label label = new Label();
      label.Content = name;
      // The F# format turns the count into text; for example, a count of 3 gives "Based on 3 of
      // your top artists".
      label.ToolTip = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<int,string>, Unit, string, string, int>("Based on %d of your top artists")).Invoke(count);
      // Each label's closure captures its own window and name, so a click opens that artist's
      // page.
      label.MouseLeftButtonUp += (sender, args) => FSharpFunc<Window, string>.InvokeFast<Unit>(ZenraNia.UI.Navigation.Loader.Artist, window, name);
      return label;
    }
    
    public static void Load(Window window)
    {
      Grid page = (Grid)XAML.LoadXaml("User.xaml");
      StackPanel playcountPanel = (StackPanel)XAML.FindControl("PlaycountRecommendations", page);
      StackPanel durationPanel = (StackPanel)XAML.FindControl("DurationRecommendations", page);
      StackPanel songcountPanel = (StackPanel)XAML.FindControl("SongcountRecommendations", page);
      ILibrary lib = ApplicationState.GetMediaLibrary(window);
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      FSharpAsync<Unit> work = builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitVar =>
      {
        // The triple holds the playcount, duration and songcount lists as Item1, Item2 and Item3,
        // in that order.
        Tuple<IEnumerable<Tuple<string,int>>,IEnumerable<Tuple<string,int>>,IEnumerable<Tuple<string,int>>> recommendations = UserRecommendations.Recommendations<Tuple<string,string>>(lib, ApplicationState.ArtistSelectionManager);
        IEnumerable<Tuple<string,int>> songcount = recommendations.Item3;
        IEnumerable<Tuple<string,int>> playcount = recommendations.Item1;
        IEnumerable<Tuple<string,int>> duration = recommendations.Item2;
        // Labels and panels must be touched on the UI thread, so the continuation resumes on
        // ApplicationState.UiContext before any label is created.
        return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext), FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(switched =>
        {
          // ToList forces the lazy sequence, so every label is built before the panel's children
          // are replaced.
          XAML.SetPanelChildren<Label>(playcountPanel, SeqModule.ToList<Label>(SeqModule.Map<Tuple<string,int>, Label>(FSharpFunc<Tuple<string,int>, Label>.FromConverter(artist => MakeArtistLabel(window, artist.Item1, artist.Item2)), playcount)));
          XAML.SetPanelChildren<Label>(durationPanel, SeqModule.ToList<Label>(SeqModule.Map<Tuple<string,int>, Label>(FSharpFunc<Tuple<string,int>, Label>.FromConverter(artist => MakeArtistLabel(window, artist.Item1, artist.Item2)), duration)));
          XAML.SetPanelChildren<Label>(songcountPanel, SeqModule.ToList<Label>(SeqModule.Map<Tuple<string,int>, Label>(FSharpFunc<Tuple<string,int>, Label>.FromConverter(artist => MakeArtistLabel(window, artist.Item1, artist.Item2)), songcount)));
          return builder.Zero();
        }));
      }));
      // The null argument means no cancellation token is passed, and Start returns without waiting
      // for the job.
      FSharpAsync.Start(work, null);
      ZenraNia.UI.Navigation.Navigate("User", page, window);
    }
    
  }
  

}
