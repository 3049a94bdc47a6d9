/*
 * Builds a genre's information page from a XAML template and fills three parts of it by separate
 * asynchronous workflows. One shows the genre's Freebase description, one lists the artists of
 * that genre in the window's media library, and one lists Freebase artists for the genre that the
 * genre selection manager does not report as selected. Each workflow does its lookup on the thread
 * it was started on, then switches to ApplicationState.UiContext before touching controls. All
 * three share the same page Grid but write to different named controls. Every artist name becomes
 * a label that opens that artist's page when the left mouse button is released on it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using ZenraNia.Libraries;
using ZenraNia.UI;
using ZenraNia.WebData.Freebase;

namespace ZenraNia.UI.Controllers.Information
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Genre
  {
    /// <summary>
    /// Each label gets its own ShowArtistClick holding this window and name, so a click always
    /// opens the artist the label shows. The event and that callback are handed to
    /// CommonExtensions.AddToObservable.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static System.Windows.Controls.Label CreateArtistLabel(Window window, string name)
    {
      System.Windows.Controls.Label label = new System.Windows.Controls.Label();
      label.Content = name;
      // CreateEvent builds an F# event from three pieces: an add function and a remove function,
      // both bound to this label's MouseLeftButtonUp, and a factory that turns an F# callback into
      // a MouseButtonEventHandler delegate.
      IEvent<System.Windows.Input.MouseButtonEventHandler, System.Windows.Input.MouseButtonEventArgs> onClick = RuntimeHelpers.CreateEvent<System.Windows.Input.MouseButtonEventHandler, System.Windows.Input.MouseButtonEventArgs>(new Genre.AddMouseUpHandler(label), new Genre.RemoveMouseUpHandler(label), new Genre.CreateMouseUpHandler());
      CommonExtensions.AddToObservable<System.Windows.Input.MouseButtonEventArgs>(onClick, new Genre.ShowArtistClick(window, name));
      return label;
    }

    /// <summary>
    /// Only builds the workflow. Delay defers the Freebase description lookup in
    /// LoadInformationBody until the workflow is started, as Load does.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static FSharpAsync<Unit> LoadInformation(Grid page, string genreName)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay<Unit>(new Genre.LoadInformationBody(page, genreName, builder));
    }

    /// <summary>
    /// Also a deferred workflow, run by LoadOwnedArtistsBody only once started.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    internal static FSharpAsync<Unit> LoadOwnedArtists(Window window, Grid page, ILibrary lib, string genre)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay<Unit>(new Genre.LoadOwnedArtistsBody(window, page, lib, genre, builder));
    }

    /// <summary>
    /// Deferred as well; LoadFreebaseArtistsBody does the Freebase query and the selection filter
    /// once started.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static FSharpAsync<Unit> LoadFreebaseArtists(Window window, Grid page, string genreName)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay<Unit>(new Genre.LoadFreebaseArtistsBody(window, page, genreName, builder));
    }

    /// <summary>
    /// The page must be loaded first because all three workflows capture it. The workflows are
    /// started and not awaited, so Navigate runs at once and the page fills in as each workflow
    /// finishes, in whatever order they complete.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static void Load(Window window, string genre)
    {
      Grid page = (Grid) XAML.LoadXaml("GenreInformation.xaml");
      XAML.SetControlContents<string>("GenreHeading", page, genre);
      // A null cancellation token argument makes Start use the default cancellation token.
      FSharpAsync.Start(Genre.LoadInformation(page, genre), null);
      FSharpAsync.Start(Genre.LoadOwnedArtists(window, page, ApplicationState.GetMediaLibrary(window), genre), null);
      FSharpAsync.Start(Genre.LoadFreebaseArtists(window, page, genre), null);
      // The navigation key joins a prefix and the genre, e.g. genre "Jazz" gives
      // "GenreInformation:Jazz".
      ZenraNia.UI.Navigation.Navigate("GenreInformation:" + genre, page, window);
    }

    /// <summary>
    /// The event argument is ignored. The type parameter lets any event args type be passed
    /// through.
    /// </summary>
    internal static void ShowArtistInfo<T>(Window window, string artistName, T e)
    {
      ZenraNia.UI.Navigation.Loader.Artist.Invoke(window).Invoke(artistName);
    }

    /// <summary>
    /// Wraps subscribing a delegate to the label's MouseLeftButtonUp so CreateEvent can call it.
    /// RemoveMouseUpHandler undoes this for the same label.
    /// </summary>
    internal class AddMouseUpHandler : FSharpFunc<System.Windows.Input.MouseButtonEventHandler, Unit>
    {
      public System.Windows.Controls.Label eventTarget;

      internal AddMouseUpHandler(System.Windows.Controls.Label eventTarget)
      {
        this.eventTarget = eventTarget;
      }

      public override Unit Invoke(System.Windows.Input.MouseButtonEventHandler eventDelegate)
      {
        this.eventTarget.MouseLeftButtonUp += eventDelegate;
        return null;
      }
    }

    internal class RemoveMouseUpHandler : FSharpFunc<System.Windows.Input.MouseButtonEventHandler, Unit>
    {
      public System.Windows.Controls.Label eventTarget;

      internal RemoveMouseUpHandler(System.Windows.Controls.Label eventTarget)
      {
        this.eventTarget = eventTarget;
      }

      public override Unit Invoke(System.Windows.Input.MouseButtonEventHandler eventDelegate)
      {
        this.eventTarget.MouseLeftButtonUp -= eventDelegate;
        return null;
      }
    }

    /// <summary>
    /// Adapts a curried F# callback, taking sender and then args, to the two-argument shape a
    /// MouseButtonEventHandler needs. InvokeFast applies both arguments in one call.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    internal sealed class MouseUpInvoker
    {
      public FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>> callback;

      public MouseUpInvoker(FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>> callback)
      {
        this.callback = callback;
      }

      internal void Invoke(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
        FSharpFunc<object, System.Windows.Input.MouseButtonEventArgs>.InvokeFast<Unit>(this.callback, sender, e);
      }
    }

    /// <summary>
    /// Each call wraps a fresh MouseUpInvoker, so every subscription gets its own delegate
    /// instance, which the remove function can later detach.
    /// </summary>
    [Serializable]
    internal class CreateMouseUpHandler : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>>, System.Windows.Input.MouseButtonEventHandler>
    {
      internal CreateMouseUpHandler()
      {
      }

      public override System.Windows.Input.MouseButtonEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>> callback)
      {
        return new System.Windows.Input.MouseButtonEventHandler(new Genre.MouseUpInvoker(callback).Invoke);
      }
    }

    internal class ShowArtistClick : FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>
    {
      public Window window;
      public string artistName;

      internal ShowArtistClick(Window window, string artistName)
      {
        this.window = window;
        this.artistName = artistName;
      }

      /// <summary>
      /// Runs on each left-button release over the label and forwards to ShowArtistInfo with the
      /// captured window and artist name.
      /// </summary>
      public override Unit Invoke(System.Windows.Input.MouseButtonEventArgs a)
      {
        Genre.ShowArtistInfo<System.Windows.Input.MouseButtonEventArgs>(this.window, this.artistName, a);
        return null;
      }
    }

    /// <summary>
    /// Runs after the switch to the UI context. It fills the description viewer from the HTML text,
    /// then hides the loading indicator, and Zero ends the workflow.
    /// </summary>
    internal class ShowDescription : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Grid page;
      public FSharpAsyncBuilder builder;
      public string info;

      internal ShowDescription(Grid page, FSharpAsyncBuilder builder, string info)
      {
        this.page = page;
        this.builder = builder;
        this.info = info;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // CleanHtml turns the Freebase HTML into a FlowDocument, because the viewer control takes
        // FlowDocument content rather than raw markup.
        XAML.SetFlowDocument("GeneralInformationViewer", this.page, CleanHtml.ConvertToFlowDocument(this.info));
        // The indicator is collapsed only after the viewer is set, so it stays visible until the
        // description is actually shown.
        XAML.CollapseUiElement("LoadingInfo", this.page);
        return this.builder.Zero();
      }
    }

    internal class LoadInformationBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Grid page;
      public string genreName;
      public FSharpAsyncBuilder builder;

      internal LoadInformationBody(Grid page, string genreName, FSharpAsyncBuilder builder)
      {
        this.page = page;
        this.genreName = genreName;
        this.builder = builder;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // This call is synchronous and runs on the thread the workflow was started on, not the UI
        // thread, so a slow lookup does not block the window.
        string description = global::ZenraNia.WebData.Freebase.Genre.GetDescription(this.genreName);
        // WPF controls may only be changed on their dispatcher thread, so the workflow binds a
        // switch to the UI context before ShowDescription touches the page.
        return this.builder.Bind<Unit, Unit>(FSharpAsync.SwitchToContext(ApplicationState.UiContext), new Genre.ShowDescription(this.page, this.builder, description));
      }
    }

    internal class CreateOwnedArtistLabel : FSharpFunc<string, System.Windows.Controls.Label>
    {
      public Window window;

      internal CreateOwnedArtistLabel(Window window)
      {
        this.window = window;
      }

      public override System.Windows.Controls.Label Invoke(string name)
      {
        return Genre.CreateArtistLabel(this.window, name);
      }
    }

    /// <summary>
    /// Replaces the children of StackArtists with one label per owned artist. Map is lazy; ToList
    /// forces it, so the artist sequence is enumerated here, on the UI thread.
    /// </summary>
    internal class ShowOwnedArtists : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Window window;
      public Grid page;
      public FSharpAsyncBuilder builder;
      public IEnumerable<string> artists;

      internal ShowOwnedArtists(Window window, Grid page, FSharpAsyncBuilder builder, IEnumerable<string> artists)
      {
        this.window = window;
        this.page = page;
        this.builder = builder;
        this.artists = artists;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        Panel panel = (Panel) XAML.FindControl("StackArtists", this.page);
        XAML.SetPanelChildren<System.Windows.Controls.Label>(panel, SeqModule.ToList<System.Windows.Controls.Label>(SeqModule.Map<string, System.Windows.Controls.Label>(new Genre.CreateOwnedArtistLabel(this.window), this.artists)));
        return this.builder.Zero();
      }
    }

    internal class LoadOwnedArtistsBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Window window;
      public Grid page;
      public ILibrary lib;
      public string genre;
      public FSharpAsyncBuilder builder;

      internal LoadOwnedArtistsBody(Window window, Grid page, ILibrary lib, string genre, FSharpAsyncBuilder builder)
      {
        this.window = window;
        this.page = page;
        this.lib = lib;
        this.genre = genre;
        this.builder = builder;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // The library is queried with a one-element list holding this genre. InformationMain
        // passes an empty list for its full artist list.
        IEnumerable<string> artists = this.lib.GetArtists(FSharpList<string>.Cons(this.genre, FSharpList<string>.Empty));
        return this.builder.Bind<Unit, Unit>(FSharpAsync.SwitchToContext(ApplicationState.UiContext), new Genre.ShowOwnedArtists(this.window, this.page, this.builder, artists));
      }
    }

    /// <summary>
    /// Used as a Filter predicate: it keeps a name only when ApplicationState.GenreSelectionManager
    /// does not report it as selected.
    /// </summary>
    [Serializable]
    internal class IsGenreNotSelected : FSharpFunc<string, bool>
    {
      internal IsGenreNotSelected()
      {
      }

      public override bool Invoke(string f)
      {
        return !ApplicationState.GenreSelectionManager.IsItemSelected(f);
      }
    }

    internal class CreateOtherArtistLabel : FSharpFunc<string, System.Windows.Controls.Label>
    {
      public Window window;

      internal CreateOtherArtistLabel(Window window)
      {
        this.window = window;
      }

      public override System.Windows.Controls.Label Invoke(string name)
      {
        return Genre.CreateArtistLabel(this.window, name);
      }
    }

    internal class ShowOtherArtists : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Window window;
      public Grid page;
      public FSharpAsyncBuilder builder;
      public IEnumerable<string> artists;

      internal ShowOtherArtists(Window window, Grid page, FSharpAsyncBuilder builder, IEnumerable<string> artists)
      {
        this.window = window;
        this.page = page;
        this.builder = builder;
        this.artists = artists;
      }

      /// <summary>
      /// Same pattern as ShowOwnedArtists, but targets the StackOtherArtists panel.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        Panel panel = (Panel) XAML.FindControl("StackOtherArtists", this.page);
        XAML.SetPanelChildren<System.Windows.Controls.Label>(panel, SeqModule.ToList<System.Windows.Controls.Label>(SeqModule.Map<string, System.Windows.Controls.Label>(new Genre.CreateOtherArtistLabel(this.window), this.artists)));
        return this.builder.Zero();
      }
    }

    internal class LoadFreebaseArtistsBody : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Window window;
      public Grid page;
      public string genreName;
      public FSharpAsyncBuilder builder;

      internal LoadFreebaseArtistsBody(Window window, Grid page, string genreName, FSharpAsyncBuilder builder)
      {
        this.window = window;
        this.page = page;
        this.genreName = genreName;
        this.builder = builder;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Filter is lazy, so the IsItemSelected checks do not run here. They run when
        // ShowOtherArtists enumerates the sequence on the UI thread.
        IEnumerable<string> artists = SeqModule.Filter<string>(new Genre.IsGenreNotSelected(), global::ZenraNia.WebData.Freebase.Genre.GetArtists(this.genreName));
        // Switches to the UI context before ShowOtherArtists writes to the page, as the other two
        // workflows do.
        return this.builder.Bind<Unit, Unit>(FSharpAsync.SwitchToContext(ApplicationState.UiContext), new Genre.ShowOtherArtists(this.window, this.page, this.builder, artists));
      }
    }
  }
}
