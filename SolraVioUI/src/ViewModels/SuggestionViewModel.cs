/*
 * Holds one search suggestion: the display text and the words to highlight for a Common object.
 */
using System.Collections.Generic;
using SolraVio.Tools;

namespace SolraVio.UI.ViewModels {
  public class SuggestionViewModel {
    public string Text { get; private set; }
    public IEnumerable<string> Highlights { get; private set; }
    public SolraVio.Interface.Common Common { get; private set; }

    public SuggestionViewModel(SolraVio.Interface.Common obj, IEnumerable<string> highlights) {
      Highlights = highlights;
      // Text is read once from obj.ToString(), and ToString returns it, so later changes to obj
      // are not shown.
      Text = obj.ToString();
      Common = obj;
    }

    public override string ToString() {
      return Text;
    }
  }
}
