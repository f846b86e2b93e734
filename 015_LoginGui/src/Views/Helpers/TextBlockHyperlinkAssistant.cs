/*
 * Rebuilds a TextBlock's inlines whenever its attached FormattedText value changes, turning each
 * https URL into a Hyperlink and the text around it into plain runs.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LoginGui.Views.Helpers
{
  public static class TextBlockHyperlinkAssistant
  {
    public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register("FormattedText", typeof(string), typeof(TextBlockHyperlinkAssistant), new PropertyMetadata(string.Empty, OnSetText));

    public static string GetFormattedText(DependencyObject obj)
    {
      return (string)obj.GetValue(FormattedTextProperty);
    }

    public static void SetFormattedText(DependencyObject obj, string value)
    {
      obj.SetValue(FormattedTextProperty, value);
    }

    private static void OnSetText(DependencyObject dependencyProperty, DependencyPropertyChangedEventArgs e)
    {
      var textBlock = dependencyProperty as TextBlock;
      // The property can be attached to any element, but only TextBlocks are rewritten.
      if (textBlock == null)
      {
        return;
      }

      // Clearing first means a new value replaces, rather than appends to, the previous inlines.
      textBlock.Inlines.Clear();
      var format = e.NewValue as string;
      // Null or blank input leaves the text block empty.
      if (string.IsNullOrWhiteSpace(format))
      {
        return;
      }

      var regX = new Regex(@"(https://[^\s]+)", RegexOptions.IgnoreCase);
      var textPieces = regX.Split(format);
      for (var i = 0; i < textPieces.Length; i++)
      {
        if (i % 2 == 0)
        {
          textBlock.Inlines.Add(new Run { Text = textPieces[i] });
        }
        else
        {
          var uri = new Uri(textPieces[i]);
          var hyperlink = new Hyperlink { NavigateUri = uri };
          hyperlink.Inlines.Add(new Run {Text = textPieces[i]});
          textBlock.Inlines.Add(hyperlink);
        }
      }
    }
  }
}
