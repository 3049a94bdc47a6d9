/*
 * Builds the library overview page: the window's media library supplies its genres and artists,
 * each list is sorted, and each name becomes a clickable label in a stack panel. CreateSelector
 * picks the click action from the Level passed in. A genre label opens the genre page, an artist
 * label opens the artist page, and any other level gives a label that ignores clicks. Everything
 * here runs synchronously on the calling thread before navigating to the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static ZenraNia.Common.Levels;
using ZenraNia.Libraries;
using ZenraNia.UI;

namespace ZenraNia.UI.Controllers
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class InformationMain
  {
    /// <summary>
    /// The click action is picked by Level's union tag: tag 0 loads a genre page, tag 1 loads an
    /// artist page, and any other tag gives IgnoreClick.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static Label CreateSelector(Window window, Level level, string name)
    {
      FSharpFunc<Window, FSharpFunc<string, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>>> loadInformation;
      switch (level.Tag)
      {
        case 0:
        {
          loadInformation = new InformationMain.LoadGenreClick();
          break;
        }
        case 1:
        {
          loadInformation = new InformationMain.LoadArtistClick();
          break;
        }
        default:
        {
          loadInformation = new InformationMain.IgnoreClick();
          break;
        }
      }
      Label label = new Label();
      label.Content = name;
      // InvokeFast applies window and name to the three-argument click up front, leaving a
      // callback that needs only the mouse event args. For example, tag 0 with name "Rock" gives a
      // callback that calls Loader.Genre(window)("Rock").
      CommonExtensions.AddToObservable<System.Windows.Input.MouseButtonEventArgs>(RuntimeHelpers.CreateEvent<System.Windows.Input.MouseButtonEventHandler, System.Windows.Input.MouseButtonEventArgs>(new InformationMain.AddMouseUpHandler(label), new InformationMain.RemoveMouseUpHandler(label), new InformationMain.CreateMouseUpHandler()), FSharpFunc<Window, string>.InvokeFast<FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>>(loadInformation, window, name));
      return label;
    }

    /// <summary>
    /// The "your library" page: the selected library's genres and artists, each name opening its
    /// page.
    /// </summary>
    internal static void Load(Window window)
    {
      Grid page = (Grid) XAML.LoadXaml("InformationMain.xaml");
      ILibrary lib = ApplicationState.GetMediaLibrary(window);
      // The genres are copied into an F# list and sorted with F# string comparison, which is
      // ordinal. So ["rock"; "Jazz"; "blues"] becomes ["Jazz"; "blues"; "rock"], since uppercase
      // letters sort before lowercase.
      XAML.SetPanelChildren<Label>((Panel) XAML.FindControl("StackGenres", page), ListModule.Map<string, Label>(new InformationMain.CreateSelectorClosure(window, Level.Genre), ListModule.Sort(ListModule.OfSeq(lib.GetGenres()))));
      // The artists are queried with an empty filter list and sorted the same way as the genres.
      XAML.SetPanelChildren<Label>((Panel) XAML.FindControl("StackArtists", page), ListModule.Map<string, Label>(new InformationMain.CreateSelectorClosure(window, Level.Artist), ListModule.Sort(ListModule.OfSeq(lib.GetArtists(FSharpList<string>.Empty)))));
      ZenraNia.UI.Navigation.Navigate("InformationMain", page, window);
    }

    /// <summary>
    /// The event args are ignored; only the window and the genre name reach the navigation loader.
    /// </summary>
    internal static void LoadGenre(Window window, string name, System.Windows.Input.MouseButtonEventArgs e)
    {
      ZenraNia.UI.Navigation.Loader.Genre.Invoke(window).Invoke(name);
    }

    internal static void LoadArtist(Window window, string name, System.Windows.Input.MouseButtonEventArgs e)
    {
      ZenraNia.UI.Navigation.Loader.Artist.Invoke(window).Invoke(name);
    }

    [Serializable]
    internal class LoadGenreClick : OptimizedClosures.FSharpFunc<Window, string, System.Windows.Input.MouseButtonEventArgs, Unit>
    {
      internal LoadGenreClick()
      {
      }

      public override Unit Invoke(Window window, string name, System.Windows.Input.MouseButtonEventArgs e)
      {
        InformationMain.LoadGenre(window, name, e);
        return null;
      }
    }

    [Serializable]
    internal class LoadArtistClick : OptimizedClosures.FSharpFunc<Window, string, System.Windows.Input.MouseButtonEventArgs, Unit>
    {
      internal LoadArtistClick()
      {
      }

      public override Unit Invoke(Window window, string name, System.Windows.Input.MouseButtonEventArgs e)
      {
        InformationMain.LoadArtist(window, name, e);
        return null;
      }
    }

    /// <summary>
    /// Returns unit and does nothing, so labels of any other level are shown but cannot be clicked
    /// through.
    /// </summary>
    [Serializable]
    internal class IgnoreClick : OptimizedClosures.FSharpFunc<Window, string, System.Windows.Input.MouseButtonEventArgs, Unit>
    {
      internal IgnoreClick()
      {
      }

      public override Unit Invoke(Window window, string name, System.Windows.Input.MouseButtonEventArgs e)
      {
        return null;
      }
    }

    /// <summary>
    /// Subscribes and unsubscribes delegates on the label's MouseLeftButtonUp for the event that
    /// CreateSelector builds.
    /// </summary>
    internal class AddMouseUpHandler : FSharpFunc<System.Windows.Input.MouseButtonEventHandler, Unit>
    {
      public Label eventTarget;

      internal AddMouseUpHandler(Label eventTarget)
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
      public Label eventTarget;

      internal RemoveMouseUpHandler(Label eventTarget)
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
    /// Calls the curried sender-then-args callback with both arguments at once, matching the
    /// MouseButtonEventHandler signature.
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
    /// Wraps every callback in its own invoker, so each subscription holds its own delegate.
    /// </summary>
    [Serializable]
    internal class CreateMouseUpHandler : FSharpFunc<FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>>, System.Windows.Input.MouseButtonEventHandler>
    {
      internal CreateMouseUpHandler()
      {
      }

      public override System.Windows.Input.MouseButtonEventHandler Invoke(FSharpFunc<object, FSharpFunc<System.Windows.Input.MouseButtonEventArgs, Unit>> callback)
      {
        return new System.Windows.Input.MouseButtonEventHandler(new InformationMain.MouseUpInvoker(callback).Invoke);
      }
    }

    internal partial class CreateSelectorClosure : FSharpFunc<string, Label>
    {
      public Window window;
      public Level level;

      internal CreateSelectorClosure(Window window, Level level)
      {
        this.window = window;
        this.level = level;
      }

      /// <summary>
      /// Holds window and level fixed so ListModule.Map can create one selector label per name.
      /// </summary>
      public override Label Invoke(string name)
      {
        return InformationMain.CreateSelector(this.window, this.level, name);
      }
    }
  }
}
