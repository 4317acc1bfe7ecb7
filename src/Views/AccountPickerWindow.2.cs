using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Smails.Models;

namespace Smails.Views;

/// <summary>
/// Keyboard-driven picker. Digits 1–9 choose a row directly and Enter chooses the highlighted row.
/// Only the first nine accounts are shown, one per digit key.
/// </summary>
public sealed class AccountPickerWindow : Window
{
    public Account? SelectedAccount { get; private set; }

    public bool RememberChoice => _remember.IsChecked == true;

    private readonly List<Account> _accounts;
    private readonly List<System.Windows.Controls.Border> _rows = new();
    private int _highlighted;
    private readonly CheckBox _remember;

    public AccountPickerWindow(IReadOnlyList<Account> mailAccounts, string recipients, Guid? defaultId)
    {
        // The list is capped at nine to match the D1–D9 and NumPad1–9 shortcuts. Accounts past the
        // ninth cannot be picked here.
        _accounts = mailAccounts.Take(9).ToList();
        // FindIndex returns -1 when defaultId is null or not in the list, and Max clamps that to
        // the first row.
        _highlighted = Math.Max(0, _accounts.FindIndex(a => a.Id == defaultId));

        Title = "Send from";
        WindowStyle = WindowStyle.ToolWindow;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;
        Background = new SolidColorBrush(Color.FromRgb(0x24, 0x24, 0x27));

        var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 320 };

        if (!string.IsNullOrWhiteSpace(recipients))
            panel.Children.Add(new TextBlock
            {
                Text = "To: " + recipients,
                Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xCC)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 360,
                Margin = new Thickness(2, 0, 2, 10),
            });

        for (int i = 0; i < _accounts.Count; i++) panel.Children.Add(MakeRow(i, _accounts[i]));

        _remember = new CheckBox
        {
            Content = "Always use this account",
            Foreground = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xCC)),
            Margin = new Thickness(2, 10, 2, 4),
        };
        panel.Children.Add(_remember);

        panel.Children.Add(new TextBlock
        {
            Text = "1–9 select · Enter confirm · Esc cancel",
            Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x8A, 0x90)),
            FontSize = 11,
            Margin = new Thickness(2, 4, 2, 0),
        });

        Content = panel;
        // The highlight is applied only after MakeRow has filled _rows, because UpdateHighlight
        // walks that list.
        UpdateHighlight();
    }

    private System.Windows.Controls.Border MakeRow(int index, Account account)
    {
        var avatar = new Ellipse
        {
            Width = 28, Height = 28,
            Fill = new SolidColorBrush(AvatarColor(account.ColorSeed))
        };
        // The avatar letter comes from the email and falls back to the label. If both are empty it
        // shows "?".
        string letterSource = string.IsNullOrEmpty(account.Email) ? account.Label : account.Email;
        var letter = new TextBlock
        {
            Text = string.IsNullOrEmpty(letterSource) ? "?" : letterSource.Substring(0, 1).ToUpperInvariant(),
            Foreground = Brushes.White,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var grid = new Grid { Width = 28, Height = 28 };
        grid.Children.Add(avatar);
        grid.Children.Add(letter);

        var number = new TextBlock
        {
            Text = (index + 1).ToString(),
            Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x8A, 0x90)),
            Width = 18,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var label = new TextBlock
        {
            Text = account.Label,
            Foreground = Brushes.White,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 280,
        };

        var inner = new StackPanel { Orientation = Orientation.Horizontal };
        inner.Children.Add(number);
        inner.Children.Add(grid);
        inner.Children.Add(label);

        var rowBorder = new System.Windows.Controls.Border
        {
            Child = inner,
            Padding = new Thickness(8, 6, 12, 6),
            Margin = new Thickness(0, 2, 0, 2),
            CornerRadius = new CornerRadius(8),
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        // Each lambda captures its own loop index. Mouse hover moves the same highlight that the
        // arrow keys use, so Enter confirms whatever the pointer last touched.
        rowBorder.MouseLeftButtonUp += (_, __) => Choose(index);
        rowBorder.MouseEnter += (_, __) => { _highlighted = index; UpdateHighlight();};
        _rows.Add(rowBorder);
        return rowBorder;
    }

    private void UpdateHighlight()
    {
        for (int i = 0; i < _rows.Count; i++)
            _rows[i].Background = i == _highlighted
                ? new SolidColorBrush(Color.FromRgb(0x33, 0x55, 0x99))
                : Brushes.Transparent;
    }

    /// <summary>
    /// The bounds check makes a digit key beyond the row count do nothing. For example, pressing 5
    /// with three accounts leaves the dialog open.
    /// </summary>
    private void Choose(int index)
    {
        if (index < 0 || index >= _accounts.Count) return;
        SelectedAccount = _accounts[index];
        DialogResult = true;
        Close();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key >= Key.D1 && e.Key <= Key.D9)
        {
            // Key.D1 through Key.D9 are consecutive enum values, so the subtraction gives a
            // zero-based row. For example, D3 - D1 = 2.
            Choose(e.Key - Key.D1);
            e.Handled = true;
        }
        else if (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9)
        {
            Choose(e.Key - Key.NumPad1);
            e.Handled = true;
        }
        else if (e.Key == Key.Enter)
        {
            Choose(_highlighted);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            DialogResult = false;
            Close();
            e.Handled = true;
        }
        else if (e.Key == Key.Up)
        {
            // Adding Count before the modulo keeps the result non-negative, so Up from row 0 wraps
            // to the last row. With 4 rows, (0 - 1 + 4) % 4 = 3.
            _highlighted = (_highlighted - 1 + _accounts.Count) % _accounts.Count;
            UpdateHighlight();
            e.Handled = true;
        }
        else if (e.Key == Key.Down)
        {
            _highlighted = (_highlighted + 1) % _accounts.Count;
            UpdateHighlight();
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    private static Color AvatarColor(int seed)
    {
        Color[] palette =
        {
            Color.FromRgb(0xD9, 0x3F, 0x2B), Color.FromRgb(0x1A, 0x73, 0xE8),
            Color.FromRgb(0x18, 0x8C, 0x4F), Color.FromRgb(0xF4, 0xB4, 0x00),
            Color.FromRgb(0x8E, 0x24, 0xAA), Color.FromRgb(0x00, 0x83, 0x97),
            Color.FromRgb(0xE8, 0x71, 0x0A), Color.FromRgb(0x5F, 0x63, 0x68),
        };
        // C# % keeps the sign of the dividend, so the double modulo maps negative seeds into
        // range. For example, seed -3 gives ((-3 % 8) + 8) % 8 = 5.
        return palette[((seed % palette.Length) + palette.Length) % palette.Length];
    }
}
