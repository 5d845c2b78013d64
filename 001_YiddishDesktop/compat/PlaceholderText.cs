// net48's TextBox has no PlaceholderText (it came with .NET Core 3.0). This stands in for it as
// .NET draws it: grey words over the box while it is empty and does not have focus.
using System.Runtime.CompilerServices;

namespace System.Windows.Forms;

internal static class PlaceholderTextCompat
{
    private static readonly ConditionalWeakTable<TextBox, Label> Hints = new();

    extension(TextBox t)
    {
        public string PlaceholderText
        {
            get => Hints.TryGetValue(t, out var l) ? l.Text : "";
            set => Hint(t).Text = value;
        }
    }

    /// <summary>The box's grey label, made on first use and kept in step with the box.</summary>
    private static Label Hint(TextBox t)
    {
        if (Hints.TryGetValue(t, out var l)) return l;
        l = new Label { Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText, UseMnemonic = false, Cursor = Cursors.IBeam };
        Hints.Add(t, l);
        void Show()
        {
            l.Font = t.Font; l.BackColor = t.BackColor; l.RightToLeft = t.RightToLeft;
            l.Visible = t.TextLength == 0 && !t.Focused;
        }
        t.TextChanged += (_, _) => Show();
        t.GotFocus += (_, _) => Show();
        t.LostFocus += (_, _) => Show();
        t.FontChanged += (_, _) => Show();
        t.BackColorChanged += (_, _) => Show();
        // A click on the words goes to the box beneath them.
        l.Click += (_, _) => t.Focus();
        t.Controls.Add(l);
        Show();
        return l;
    }
}
