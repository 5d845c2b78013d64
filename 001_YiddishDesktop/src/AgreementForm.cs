/*
 * Builds a fixed, always-on-top dialog that shows the heading and body returned by Legal.Shown for
 * the current language, with an extra notice above them when changed is true. Agreed turns true
 * only through the agree button, so closing the dialog any other way leaves it false for the
 * caller to read afterwards.
 */
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>Asks once, plainly, where the text goes, and again only when that sentence changes.</summary>
internal sealed class AgreementForm : Form
{
    public bool Agreed { get; private set; }

    public AgreementForm(bool changed = false)
    {
        var (heading, body, verb) = Legal.Shown(L.Lang);

        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        Text = "Yiddish Desktop";
        TopMost = true;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.White;
        Font = Ui.F(10.5f);
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Both settings are needed to mirror the layout for right-to-left languages, not just the
        // text direction.
        RightToLeft = L.Rtl ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = L.Rtl;

        var panel = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.TopDown,
            AutoSize = true,
            Padding = new Padding(22, 18, 22, 18),
            WrapContents = false,
        };
        if (changed)
        {
            panel.Controls.Add(new Label
            {
                Text = L.T("One sentence at the end is new. Until you agree, everything keeps working as before."),
                ForeColor = Ui.Ink,
                AutoSize = true,
                MaximumSize = new Size(460, 0),
                Margin = new Padding(0, 0, 0, 10),
            });
        }
        // A maximum height of 0 leaves height unbounded, so the text wraps at 460 pixels and the
        // label grows downward.
        panel.Controls.Add(new Label
        {
            Text = heading,
            Font = Ui.F(13, FontStyle.Bold),
            ForeColor = Ui.Ink,
            AutoSize = true,
            MaximumSize = new Size(460, 0),
        });
        panel.Controls.Add(new Label
        {
            Text = body,
            ForeColor = Ui.Ink2,
            AutoSize = true,
            MaximumSize = new Size(460, 0),
            Margin = new Padding(0, 8, 0, 12),
        });

        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        row.Controls.Add(Ui.Btn(L.T("I agree"), true, (_, _) => { Agreed = true; Close(); }));
        row.Controls.Add(Ui.Btn(L.T("Not now"), false, (_, _) => Close()));
        // Raises each button to at least 96 by 44, keeping any larger minimum that Ui.Btn already
        // set.
        foreach (Control c in row.Controls) c.MinimumSize = new Size(Math.Max(c.MinimumSize.Width, 96), Math.Max(c.MinimumSize.Height, 44));
        panel.Controls.Add(row);
        Controls.Add(panel);
    }
}
