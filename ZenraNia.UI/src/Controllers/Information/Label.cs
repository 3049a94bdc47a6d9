/*
 * Builds a record label information page. Load fills in the name, starts the background work and
 * navigates to the page at once. LoadInfo fetches the description, starts LoadArtists as a
 * separate job, then switches to the UI context to render the description and hide the loading
 * indicator. LoadArtists fills a panel with clickable artist labels.
 */
namespace ZenraNia.UI.Controllers.Information
{
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using ZenraNia.Common;
  using ZenraNia.WebData;
  using Freebase = ZenraNia.WebData.Freebase;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Collections;

  public static class Label
  {
    internal static System.Windows.Controls.Label CreateArtistLabel(Window window, string name)
    {
      System.Windows.Controls.Label label = new System.Windows.Controls.Label() { Content = name };

      // Clicking navigates through the artist loader with the owning window and this artist's
      // name.
      label.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) => 
        FSharpFunc<Window, string>.InvokeFast(ZenraNia.UI.Navigation.Loader.Artist, window, name);

      return label;
    }

    internal static FSharpAsync<Unit> LoadArtists(Window window, Grid page, string name)
    {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => {
        var artists = Freebase.Label.GetArtists(name);

        // With no artists the panel is left untouched and the workflow ends without switching
        // threads.
        if (SeqModule.IsEmpty(artists))
          return builder.Zero();

        // The labels are WPF elements, so they are created and placed only after switching to the
        // UI context.
        return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext),
          FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ => {
            var panel = (Panel)XAML.FindControl("PanelArtists", page);
            XAML.SetPanelChildren(panel, SeqModule.ToList(SeqModule.Map(
              FSharpFunc<string, System.Windows.Controls.Label>.FromConverter(a => CreateArtistLabel(window, a)), artists)));
            return builder.Zero();
          }));
      }));
    }

    internal static FSharpAsync<Unit> LoadInfo(Window window, Grid page, string name)
    {
      var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => {
        var info = Freebase.Label.GetDescription(name);

        // This is started rather than awaited, so the description renders without waiting for the
        // artist list.
        FSharpAsync.Start(LoadArtists(window, page, name), null);

        return builder.Bind(FSharpAsync.SwitchToContext(ApplicationState.UiContext),
          FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ => {
            XAML.SetFlowDocument("LabelInfo", page, CleanHtml.ConvertToFlowDocument(info));
            XAML.CollapseUiElement("LoadingInfo", page);
            return builder.Zero();
          }));
      }));
    }

    public static void Load(Window window, string name)
    {
      var content = (Grid)XAML.LoadXaml("LabelInformation.xaml");
      XAML.SetControlContents("LabelName", content, name);
      // The page is navigated to before its content arrives, and the async work fills it in later.
      FSharpAsync.Start(LoadInfo(window, content, name), null);
      ZenraNia.UI.Navigation.Navigate("Information:Label:"+name, content, window);
    }
  }
}
