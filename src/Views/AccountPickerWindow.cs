using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Smails.Models;

namespace Smails.Views;

/// <summary>
/// "Send from" chooser. Keyboard-first: number keys pick instantly, Enter
/// confirms the highlighted row, Escape cancels.
/// Only the first nine accounts are shown, one per digit key.
/// </summary>
public sealed class AccountPickerWindow : Window
{
  private readonly List<Account> _accounts;
  private readonly List<Border> _rows = new();
  private int _highlighted;
  private readonly CheckBox _remember;

  /// <summary>
  /// Null until a row is chosen, and it stays null on Escape.
  /// </summary>
  public Account? SelectedAccount { get; private set; }
  public bool RememberChoice => _remember.IsChecked == true;

  /// <param name="mailAccounts">The selector's entries, in rail order; only the first nine are shown.</param>
  /// <param name="recipients">What the message is for, shown so the user can confirm.</param>
  /// <param name="defaultId">The remembered choice, highlighted when the user continues.</param>
  public AccountPickerWindow(IReadOnlyList<Account> mailAccounts, string recipients, Guid? defaultId)
  {
    // The list is capped at nine to match the D1–D9 and NumPad1–9 shortcuts. Accounts past the
    // ninth cannot be picked here.
    _accounts = mailAccounts.Take(9).ToList();
    // FindIndex returns -1 when defaultId is null or not among the first nine, so the first row is
    // highlighted instead.
    _highlighted = Math.Max(0, _accounts.FindIndex(a => a.Id == defaultId));

    Title = "Send from";
    WindowStyle = WindowStyle.ToolWindow;
    ResizeMode = ResizeMode.NoResize;
    SizeToContent = SizeToContent.WidthAndHeight;
    // Opened at a mailto start, before any window it could belong to.
    WindowStartupLocation = WindowStartupLocation.CenterScreen;
    ShowInTaskbar = false;
    Background = new SolidColorBrush(Color.FromRgb(36, 36, 39));

    var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 320 };

    if (!string.IsNullOrWhiteSpace(recipients))
    {
      panel.Children.Add(new TextBlock
      {
        Text = "To: " + recipients,
        Foreground = new SolidColorBrush(Color.FromRgb(200, 200, 204)),
        TextTrimming = TextTrimming.CharacterEllipsis,
        MaxWidth = 360,
        Margin = new Thickness(2, 0, 2, 10),
      });
    }

    for (int i = 0; i < _accounts.Count; i++)
      panel.Children.Add(MakeRow(i, _accounts[i]));

    _remember = new CheckBox
    {
      Content = "Always use this account",
      Foreground = new SolidColorBrush(Color.FromRgb(200, 200, 204)),
      Margin = new Thickness(2, 10, 2, 4),
    };
    panel.Children.Add(_remember);
    panel.Children.Add(new TextBlock
    {
      Text = "1–9 select · Enter confirm · Esc cancel",
      Foreground = new SolidColorBrush(Color.FromRgb(138, 138, 144)),
      FontSize = 11,
      Margin = new Thickness(2, 4, 2, 0),
    });

    Content = panel;
    // The highlight is applied only after MakeRow has filled _rows, because UpdateHighlight
    // walks that list.
    UpdateHighlight();
  }

  private Border MakeRow(int index, Account account)
  {
    // Letter tile. ColorSeed gives each account its own colour, so rows stay
    // distinguishable at a glance even with identical labels.
    var tile = new Ellipse { Width = 28, Height = 28, Fill = new SolidColorBrush(AvatarColor(account.ColorSeed)) };
    // Uses the email first, then the label, and "?" when both are empty.
    var basis = !string.IsNullOrEmpty(account.Email) ? account.Email : account.Label;
    var letter = new TextBlock
    {
      Text = string.IsNullOrEmpty(basis) ? "?" : basis.Substring(0, 1).ToUpperInvariant(),
      Foreground = Brushes.White,
      FontWeight = FontWeights.SemiBold,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center,
    };

    var avatar = new Grid { Width = 28, Height = 28 };
    avatar.Children.Add(tile);
    avatar.Children.Add(letter);

    var row = new StackPanel { Orientation = Orientation.Horizontal };
    // The number shown is one-based to match its key: row index 0 reads "1" and answers to 1.
    row.Children.Add(new TextBlock
    {
      Text = (index + 1).ToString(),
      Foreground = new SolidColorBrush(Color.FromRgb(138, 138, 144)),
      Width = 18,
      VerticalAlignment = VerticalAlignment.Center,
    });
    row.Children.Add(avatar);
    row.Children.Add(new TextBlock
    {
      Text = account.Label,
      Foreground = Brushes.White,
      Margin = new Thickness(10, 0, 0, 0),
      VerticalAlignment = VerticalAlignment.Center,
      TextTrimming = TextTrimming.CharacterEllipsis,
      MaxWidth = 280,
    });

    var border = new Border
    {
      Child = row,
      Padding = new Thickness(8, 6, 12, 6),
      Margin = new Thickness(0, 2, 0, 2),
      CornerRadius = new CornerRadius(8),
      Background = Brushes.Transparent,
      Cursor = Cursors.Hand,
    };
    // index is a parameter, so each row's handlers keep their own value.
    border.MouseLeftButtonUp += (_, _) => Choose(index);
    // Hovering moves the highlight, so Enter afterwards picks the hovered row.
    border.MouseEnter += (_, _) => { _highlighted = index; UpdateHighlight(); };
    _rows.Add(border);
    return border;
  }

  private void UpdateHighlight()
  {
    // Repaints every row, so the previously highlighted row is cleared without being tracked.
    for (int i = 0; i < _rows.Count; i++)
      _rows[i].Background = i == _highlighted
          ? new SolidColorBrush(Color.FromRgb(51, 85, 153))
          : Brushes.Transparent;
  }

  /// <summary>
  /// The bounds check makes a digit key beyond the row count do nothing. For example, pressing 5
  /// with three accounts leaves the dialog open.
  /// </summary>
  private void Choose(int index)
  {
    // Ignores digits past the last row, for example 7 when there are three accounts.
    if (index < 0 || index >= _accounts.Count) return;
    SelectedAccount = _accounts[index];
    DialogResult = true;
    Close();
  }

  /// <summary>
  /// Digit keys map to zero-based rows: D3 or NumPad3 gives index 2. Every key still goes on to
  /// base.OnKeyDown, whether handled or not.
  /// </summary>
  protected override void OnKeyDown(KeyEventArgs e)
  {
    // D1–D9 and NumPad1–9. Both gestures exist because people use both.
    // Key.D1 through Key.D9 are consecutive enum values, so the subtraction gives a
    // zero-based row. For example, D3 - D1 = 2.
    if (e.Key >= Key.D1 && e.Key <= Key.D9) { Choose(e.Key - Key.D1); e.Handled = true; }
    else if (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9) { Choose(e.Key - Key.NumPad1); e.Handled = true; }

    else if (e.Key == Key.Enter) { Choose(_highlighted); e.Handled = true; }

    else if (e.Key == Key.Escape) { DialogResult = false; Close(); e.Handled = true; }

    else if (e.Key == Key.Up)
    {
      // Adding Count before the modulo keeps the result non-negative, so Up from row 0 wraps
      // to the last row.
      _highlighted = (_highlighted - 1 + _accounts.Count) % _accounts.Count;
      UpdateHighlight();
      e.Handled = true;
    }
    else if (e.Key == Key.Down)
    {
      // Wraps from the last row back to the first.
      _highlighted = (_highlighted + 1) % _accounts.Count;
      UpdateHighlight();
      e.Handled = true;
    }

    base.OnKeyDown(e);
  }

  // Eight fixed hues; the seed picks one so an account keeps its colour the
  // whole time it is connected. Mod guards against a negative seed.
  private static Color AvatarColor(int seed)
  {
    Color[] palette =
    {
      Color.FromRgb(217, 63, 43), Color.FromRgb(26, 115, 232),
      Color.FromRgb(24, 140, 79), Color.FromRgb(244, 180, 0),
      Color.FromRgb(142, 36, 170), Color.FromRgb(0, 131, 151),
      Color.FromRgb(232, 113, 10), Color.FromRgb(95, 99, 104),
    };
    // C# % keeps the sign of the dividend, so the double modulo maps negative seeds into range.
    // For example, seed -3 gives (-3 % 8 + 8) % 8 = 5, and seed 10 gives 2.
    return palette[(seed % palette.Length + palette.Length) % palette.Length];
  }
}
