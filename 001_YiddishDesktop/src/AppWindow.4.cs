using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop;

sealed partial class AppWindow : Form
{
    void PageHome(int _p)
{
// One page: who you're talking to, and a box to say it in.
int w = _body.ClientSize.Width - _l.P(64);
var (reg, _) = PageColumn.Fit(w, _l.P(960));
int ox = _l.P(32) + (w - reg) / 2;
_pageBox.Padding = new Padding(ox, _l.P(22), ox, _l.P(20)); // keep the card clear of the scrollbar
int bh = _body.ClientSize.Height - _l.P(42);              // the home screen fills the window
bool rtl = L.Rtl;
// An x measured from the leading edge, mirrored when the page reads right to left.
int Mir(int x, int width, int span) => rtl ? span - x - width : x;
var hp = new Panel { Size = new Size(reg, bh), Margin = Padding.Empty, BackColor = _l.Bg,
    RightToLeft = rtl ? RightToLeft.Yes : RightToLeft.No };
// The outer box stays left to right so it does not mirror the positions Mir has already mirrored.
_pageBox.RightToLeft = RightToLeft.No;      // the page lays itself out, mirrored by hand
_pageBox.Controls.Add(hp);

// The greeting, and the status beside it.
var greeting = H1(T(Greeting.For(DateTime.Now.Hour)), reg - _l.P(200));
hp.Controls.Add(greeting);
greeting.Location = new Point(Mir(0, greeting.PreferredSize.Width, reg), 0);
var sub = _l.Text(T("Talk Yiddish. It types."), 10, color: _l.Ink2);
sub.BackColor = _l.Bg;
hp.Controls.Add(sub);
sub.Location = new Point(Mir(0, sub.PreferredSize.Width, reg), greeting.PreferredSize.Height);
// The verdict, on the greeting's own line and centred on it.
_state = new StatePill(_l);
_state.Set(T("Ready to talk"), false);
hp.Controls.Add(_state);
_state.Location = new Point(Mir(reg - _state.Width, _state.Width, reg),
    Math.Max(0, (greeting.PreferredSize.Height - _state.Height) / 2));

// The way to use it — what key, what it does — and a Change that opens the chooser.
// Height comes from the content.
var how = new Card(_l, reg) { Padding = _l.P(18, 12, 18, 6), Margin = Padding.Empty };
var title = new Panel { Size = new Size(how.Inner, _l.P(26)), BackColor = _l.Card, Margin = Padding.Empty };
var howTitle = new CardTitle(_l, T("How to use"), '\uE765', _l.P(200));
title.Controls.Add(howTitle);
howTitle.Width = Math.Min(_l.P(260), System.Windows.Forms.TextRenderer.MeasureText(howTitle.Text, howTitle.Font).Width + _l.P(30));
howTitle.Location = new Point(Mir(0, howTitle.Width, how.Inner), (title.Height - howTitle.Height) / 2);
var change = new Pill(_l, T("Change"), Pill.Kind.Quiet, () => ShowSettings("shortcuts"));
title.Controls.Add(change);
change.Location = new Point(Mir(how.Inner - change.Width, change.Width, how.Inner), (title.Height - change.Height) / 2);
how.Controls.Add(title);
// The line under the title says how the key works.
var howLine = _l.Text(T(_app.KeyHow), 9.4f, color: _l.Ink2, width: how.Inner, top: 4);
howLine.BackColor = _l.Card;
how.Controls.Add(howLine);

// One row per key: a cap, what it does, and a line about it. The cap column is one width
// for every row, so the text lines up.
var rows = new List<(Control glyph, string mark, string desc)>
{
    (new KeyCaps(_l, _app.KeyName == "" ? "—" : _app.KeyName), "Dictate", "Talk Yiddish or English; it types where your cursor is."),
};
if (_app.EnglishKey != "") rows.Add((new KeyCaps(_l, _app.EnglishKey), "Translate to English", "Speak Yiddish, it types the English translation."));
if (_app.WordbookKey != "") rows.Add((new KeyCaps(_l, _app.WordbookKey), "Add a word", "Select a word, press the key, write it your way."));
rows.Add((new TrayCap(_l, T("by the clock")), "Open this window", "Click the blue י by the clock."));
// Each cap column is the widest cap plus 22, so the mark labels in all rows start at one x.
int capW = rows.Max(r => r.glyph.Width) + _l.P(22);
int textW = how.Inner - capW;
for (int i = 0; i < rows.Count; i++)
{
    var (glyph, mark, desc) = rows[i];
    // What it does first, then the words about it.
    var markLabel = new Label { Text = T(mark), Font = Ui.Semi(9.75f), ForeColor = _l.Ink, AutoSize = true, UseMnemonic = false, BackColor = _l.Card };
    // The reason, on one line if there is room.
    var reasonLabel = new Label { Text = T(desc), Font = Ui.F(9.4f, FontStyle.Regular), ForeColor = _l.Ink2, AutoSize = true, UseMnemonic = false, BackColor = _l.Card };
    int markW = markLabel.PreferredSize.Width;
    int between = _l.P(10);
    // One line only when mark, gap and reason fit in the text column; otherwise the reason wraps
    // under the mark.
    bool oneLine = markW + between + reasonLabel.PreferredSize.Width <= textW;
    // Measured, not guessed: otherwise it leans over the column's edge.
    if (!oneLine) reasonLabel.MaximumSize = new Size(textW, 0);
    // Rows never go below 38 scaled pixels, even when the text is shorter.
    int rowH = Math.Max(_l.P(38), oneLine
        ? markLabel.PreferredSize.Height + _l.P(14)
        : markLabel.PreferredSize.Height + reasonLabel.PreferredSize.Height + _l.P(14));
    var act = new Panel { Size = new Size(how.Inner, rowH), BackColor = _l.Card, Margin = Padding.Empty };
    if (i > 0)
        act.Controls.Add(new Panel { BackColor = _l.Line, Bounds = new Rectangle(0, 0, how.Inner, 1) });
    glyph.Margin = Padding.Empty;
    act.Controls.Add(glyph);
    glyph.Location = new Point(Mir(0, glyph.Width, how.Inner), (rowH - glyph.Height) / 2 + 1);
    act.Controls.Add(markLabel);
    act.Controls.Add(reasonLabel);
    if (oneLine)
    {
        markLabel.Location = new Point(Mir(capW, markW, how.Inner), (rowH - markLabel.PreferredSize.Height) / 2);
        reasonLabel.Location = new Point(Mir(capW + markW + between, reasonLabel.PreferredSize.Width, how.Inner), (rowH - reasonLabel.PreferredSize.Height) / 2 + 1);
    }
    else
    {
        int top = (rowH - markLabel.PreferredSize.Height - reasonLabel.PreferredSize.Height) / 2;
        markLabel.Location = new Point(Mir(capW, markW, how.Inner), top);
        reasonLabel.Location = new Point(Mir(capW, reasonLabel.PreferredSize.Width, how.Inner), top + markLabel.PreferredSize.Height);
    }
    how.Controls.Add(act);
}
hp.Controls.Add(how);
how.Location = new Point(0, sub.Bottom + _l.P(14));
int howH = how.PreferredSize.Height;

// What the app has done — only counts, kept on the computer: words today, this week, how
// long they'd have taken to type, and the words you've taught, all from the settings file.
var now = DateTime.Now;
var u = _app.S.Usage;
int minutes = UsageStats.MinutesSaved(u.ThisWeek(now));
var tiles = new[]
{
    (u.Today(now).ToString("N0"), "Words today"),
    (u.ThisWeek(now).ToString("N0"), "Words this week"),
    (minutes < 60 ? string.Format(T("{0} min"), minutes) : minutes % 60 == 0 ? string.Format(T("{0} h"), minutes / 60) : string.Format(T("{0} h {1} min"), minutes / 60, minutes % 60), "Saved this week"),
    // How many words the reader has taught, counted from the saved list.
    (MyWordsText.Pairs(_app.S.MyWords).Count.ToString("N0"), "Words you taught")
};
int gap = _l.P(10);
// As many per row as the width allows.
int per = HomeTiles.PerRow(reg, gap, _l.P(150));
// Tile width shares what is left after the gaps: with reg 960, gap 10 and four per row, (960 - 30)
// / 4 = 232.
int tw = (reg - (per - 1) * gap) / per;
int statsTop = how.Top + howH + _l.P(12);
// Every tile gets the height of the tallest label when wrapped to the tile's text width, with a
// floor, so a caption that wraps to two lines in one tile does not leave the row uneven.
int tileH = Math.Max(_l.P(62), tiles.Max(t => TextRenderer.MeasureText(T(t.Item2), Ui.F(9.4f), new Size(tw - _l.P(28), 0), TextFormatFlags.Default).Height) + _l.P(16));
for (int i = 0; i < tiles.Length; i++)
{
    int col = i % per, row = i / per;
    var tile = new SoftPanel(_l, 10, _l.Card) { Bounds = new Rectangle(Mir(col * (tw + gap), tw, reg), statsTop + row * (tileH + gap), tw, tileH) };
    var num = new Label { Text = tiles[i].Item1, Font = Ui.F(15.75f, FontStyle.Bold),
        ForeColor = _l.Ink, AutoSize = true, UseMnemonic = false, BackColor = _l.Card };
    var lab = new Label { Text = T(tiles[i].Item2), Font = Ui.F(9.4f), ForeColor = _l.Ink2, AutoSize = true, UseMnemonic = false, BackColor = _l.Card,
        MaximumSize = new Size(tw - _l.P(28), 0) };
    tile.Controls.Add(num);
    tile.Controls.Add(lab);
    int inner = Math.Max(_l.P(4), (tileH - num.PreferredSize.Height - lab.PreferredSize.Height) / 2);
    num.Location = new Point(Mir(_l.P(14), num.PreferredSize.Width, tw), inner);
    lab.Location = new Point(Mir(_l.P(14), lab.PreferredSize.Width, tw), inner + num.PreferredSize.Height);
    // Only the first tile gets the tooltip.
    if (i == 0) Tip(tile, T("Counts only — never your words."));
    hp.Controls.Add(tile);
}
// Rows are counted with integer division, so a short last row is not added: four tiles at three
// per row give 4 / 3 = 1 row, and the try card starts over the fourth tile. The trailing gap is
// taken back off.
int bottomBlockTop = statsTop + tiles.Length / per * (tileH + gap) - gap;

// The notice at the foot of the page: what happens to what you say.
var footer = new Panel { BackColor = _l.Bg, Bounds = new Rectangle(0, bh - _l.P(20), reg, _l.P(20)) };
// The tick first, then the plan and what the words are used for.
var privacy = _l.Text(PlanLine() + " · " + T("What you say helps make our Yiddish better"), 9.4f, color: _l.Ink2);
privacy.BackColor = _l.Bg;
var tick = new Label { Text = Glyphs.Have ? '\uE73E'.ToString() : "✓", Font = Glyphs.Have
    ? Glyphs.F(15f * _l.S) : Ui.F(9, FontStyle.Regular), ForeColor = _l.Ok, AutoSize = true, BackColor = _l.Bg };
footer.Controls.Add(tick);
footer.Controls.Add(privacy);
tick.Location = new Point(Mir(_l.P(4), tick.PreferredSize.Width, reg), (footer.Height - tick.PreferredSize.Height) / 2);
privacy.Location = new Point(Mir(_l.P(4) + tick.PreferredSize.Width + _l.P(5), privacy.PreferredSize.Width, reg), (footer.Height - privacy.PreferredSize.Height) / 2);
Tip(privacy, T("Your words go to our Yiddish engine to be written, and we keep them to make our Yiddish better."));
hp.Controls.Add(footer);
int tryTop = bottomBlockTop + _l.P(12);
// The try card fills what is left between the tiles and the footer notice.
int tryH = footer.Top - _l.P(12) - tryTop;      // ends above the notice
var panel = new SoftPanel(_l, 14, _l.Card) { Bounds = new Rectangle(0, tryTop, reg, tryH) };
hp.Controls.Add(panel);
int py = _l.P(18), pw = reg - 2 * py, scale = _l.P(12);
var panelTitle = new Label { Text = T("Try it here"), Font = Ui.Semi(10.5f), ForeColor = _l.Ink, AutoSize = true,
    UseMnemonic = false, BackColor = _l.Card };
panel.Controls.Add(panelTitle);
panelTitle.Location = new Point(Mir(py, panelTitle.PreferredSize.Width, reg), scale);
_micLabel = new Label { AutoSize = false, Font = Ui.F(9.4f), ForeColor = _l.Ink2,
    UseMnemonic = false, BackColor = _l.Card, TextAlign = rtl ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft };
int tLeft = py + panelTitle.PreferredSize.Width + _l.P(10);
_micLabel.Bounds = new Rectangle(Mir(tLeft, reg - tLeft - py, reg), scale + 1, reg - tLeft - py, panelTitle.PreferredSize.Height);
panel.Controls.Add(_micLabel);
scale += panelTitle.PreferredSize.Height + _l.P(6);

// What to try first, and the three things that happen — until they've done it.
_tryBox = null;
// The sample sentence and its three steps show only until the first try has been done.
if (!FirstTryDone)
{
    _tryBox = new Panel { BackColor = _l.Card, Bounds = new Rectangle(py, scale, pw, _l.P(62)) };
    var ask = new Label { Text = "גוט מארגן! איך רעד יידיש, און עס שרייבט זיך אליין.", Font = Ui.F(14f, FontStyle.Bold),
        ForeColor = _l.AccentInk, AutoSize = true, MaximumSize = new Size(pw, 0),
        RightToLeft = RightToLeft.Yes, UseMnemonic = false };
    _tryBox.Controls.Add(ask);
    // The sentence is right to left, so it is placed against the right edge of the box.
    ask.Location = new Point(pw - ask.PreferredSize.Width, 0);
    string[] labels = { "The microphone hears you", "Your words come in", "They are typed below" };
    int x = 0;
    for (int s = 0; s < 3; s++)
    {
        var step = _l.Text("○  " + T(labels[s]), 9.4f, color: _l.Ink2);
        step.Tag = labels[s];
        _tryBox.Controls.Add(step);
        int sw = step.PreferredSize.Width + _l.P(6);
        step.Location = new Point(Mir(x, sw, pw), _l.P(36));
        x += sw + _l.P(18);
        // The steps are kept so later code can mark them; the Tag holds the untranslated label.
        _steps[s] = step;
    }
    panel.Controls.Add(_tryBox);
    scale += _l.P(64);
}
_mic = new MicButton(_l, Go, true);

// The box grows up to six lines, from what the card has room for after the mic. A little
// is borrowed from the hint above, and a card with room to spare gives it back.
var pdPage = Ui.F(14.25f);
int minH = _mic.Height;                                  // the mic below makes this the floor
// Room is what the card height leaves after the mic, its gap and everything already placed above;
// it can be negative on a short window.
int room = tryH - _l.P(8) - minH - _l.P(4) - scale;      // what the card has, after the mic's gap
// One line's height is measured with a Hebrew letter in the box's own font.
int lineH = TextRenderer.MeasureText("א", pdPage).Height;   // one line
// PadLines.Borrow decides how much the box takes from the hint above; up to five pixels of that
// come from moving the box up, and the rest is added to the room.
int padH = PadLines.Borrow(room, lineH, _l.P(9), 6);
int give = Math.Min(padH, _l.P(5));        // what the hint gives up
scale -= give; room += padH;
var (lines, pad) = PadLines.Fit(room, lineH, 6);
// When six lines fit with space left over, the card shrinks by that surplus and the footer moves
// up under it, so there is no empty band under the box.
if (lines == 6 && room > pad) { tryH -= room - pad; panel.Height = tryH; footer.Top = panel.Bottom + _l.P(12); }
// The mic sits on the floor of the card, and the buttons meet it.
int micBottom = tryH - _l.P(8) - minH;
var pd = new TextBox { Multiline = true, BorderStyle = BorderStyle.None,
    BackColor = _l.Card, ForeColor = _l.Ink, Font = pdPage, AcceptsReturn = true,
    ScrollBars = ScrollBars.None, RightToLeft = RightToLeft.Yes,
    Bounds = new Rectangle(py, scale, pw, pad),
    PlaceholderText = FirstTryDone ? T("Your words show here") : T("Read the sentence above out loud") };
panel.Controls.Add(pd);
_pad = new Pad { Box = pd, Frame = panel };
pd.TextChanged += (_, _) => { PadButtons(); OnPadEdited(); };
WordMenu(pd, true);

// “Remember the way you said it” — hidden until the try comes out wrong (or the person
// says it didn't hear their Yiddish). Floats at the foot of the card, over the writing.
_remember = new SoftPanel(_l, 10, _l.AccentSoft) { Bounds = new Rectangle(py, micBottom - _l.P(46), pw, _l.P(42)), Visible = false };
panel.Controls.Add(_remember); _remember.BringToFront();
// This first position is replaced below once the Copy and Insert widths are known.
_mic.Location = new Point((reg - _mic.Width) / 2, micBottom);
panel.Controls.Add(_mic);

// Copy and Insert put the same thing somewhere else, so they sit apart, on the same line
// as the mic; Clear sits at the other end.
_copy = new Pill(_l, T("Copy"), Pill.Kind.Secondary, CopyPad, glyph: '\uE8C8');
_insert = new Pill(_l, T("Insert where I was"), Pill.Kind.Secondary, InsertPad,
    glyph: rtl ? '\uE72B' : '\uE72A');              // the arrow points the way the text reads
// Copy and Insert are centred on the mic's vertical middle, so all three share a line.
int rowY = micBottom + _mic.Height / 2 - _copy.Height / 2;
_copy.Location = new Point(Mir(py, _copy.Width, reg), rowY);
_insert.Location = new Point(Mir(py + _copy.Width + _l.P(8), _insert.Width, reg), rowY);
int leftEnd = py + _copy.Width + _l.P(8) + _insert.Width + _l.P(12);
// The mic stays centred unless Copy and Insert reach past the centre, in which case it starts just
// after them.
int hadLeft = Math.Max((reg - _mic.Width) / 2, leftEnd); // centred, unless the buttons need the room
_mic.Location = new Point(Mir(hadLeft, _mic.Width, reg), micBottom);
_clear = new Pill(_l, T("Clear"), Pill.Kind.Quiet, () => { _pad.Box.Text = ""; Live(); });
_clear.Location = new Point(Mir(reg - py - _clear.Width, _clear.Width, reg),
    micBottom + _mic.Height / 2 - _clear.Height / 2);
// A word count beside Clear — and nothing when the box is empty.
_padCount = new Label { AutoSize = true, Font = Ui.F(9.75f), ForeColor = _l.Ink2, UseMnemonic = false, BackColor = _l.Card };
panel.Controls.Add(_copy);
panel.Controls.Add(_insert);
panel.Controls.Add(_clear);
panel.Controls.Add(_padCount);
PadButtons();

// The busy state is recorded now so Live() can notice when it changes later.
_wasBusy = _app.Busy;
Live();

// The sentence a Fix came with. Nothing is dictated: the person is about to do the fixing.
if (_pendingFix is { } fix)
{
    // The pending fix is taken once: clearing it here keeps the next page rebuild from opening the
    // fix again.
    _pendingFix = null;
    _fixing = true;
    // With this false, partial and typed text from dictation is ignored by OnPartial and OnTyped
    // while the fix is being typed.
    _padTarget = false;         // nothing is being dictated — the person is typing the fix
    _fixBook = _pendingBook; _pendingBook = null; _fixSaid = fix;
    pd.Text = fix;
    // Setting the dictated text to the fix makes the box look unchanged since dictation, so Live()
    // does not react as if the words were new.
    _padDictated = fix;         // so Live() does not also say "not these words"
    pd.Focus();
    ShowEnd(pd);  // show the end of what was heard
    ShowHint(T("Change the word that came out wrong — we'll remember your spelling."));
}
// An offer to stay in touch, in the footer, once the time for it has come.
if (StayInTouch.Offer(_app.S.FirstTryDone, _app.S.FirstUseUtc, _app.S.Usage.WordsAll,
        _app.S.ContactMasked != "", _app.S.ContactDismissed, DateTime.UtcNow))
{
var stay = new Label { Text = T("Stay in touch"), Font = Ui.Semi(9.4f),
    ForeColor = _l.AccentInk, AutoSize = true, Cursor = Cursors.Hand,
    UseMnemonic = false, BackColor = _l.Bg };
var no = new Label { Text = "×", Font = Ui.F(10.5f), ForeColor = _l.Ink2,
    AutoSize = true, Cursor = Cursors.Hand, UseMnemonic = false, BackColor = _l.Bg };
Tip(stay, T("We'll send news about updates and Yiddish Tools offers."));
Tip(no, T("Not now"));
stay.Click += (_, _) => { _contactFocus = true; ShowPage("help"); };
// Saving before the rebuild means the offer test sees the dismissal and leaves the link out.
no.Click += (_, _) => { _app.S.ContactDismissed = true; _app.S.Save(); ShowPage("home"); };
footer.Controls.Add(stay);
footer.Controls.Add(no);
// Close sits at the trailing end and the link sits just before it, both measured from the leading
// edge and then mirrored.
int noX = reg - _l.P(4) - no.PreferredSize.Width;
int stayX = noX - _l.P(6) - stay.PreferredSize.Width;
no.Location = new Point(Mir(noX, no.PreferredSize.Width, reg), (footer.Height - no.PreferredSize.Height) / 2);
stay.Location = new Point(Mir(stayX, stay.PreferredSize.Width, reg), (footer.Height - stay.PreferredSize.Height) / 2);
}
}

// Put the caret at the end and scroll it into view.
static void ShowEnd(System.Windows.Forms.TextBox b)
{
    b.SelectionStart = b.TextLength;
    b.ScrollToCaret();
}

// Opens the home page with a sentence to correct.
public void FixFrom(string said) => FixFrom(said, null);
public void FixFrom(string said, System.Collections.Generic.IReadOnlyList<YiddishDesktop.Core.KeptPiece>? book)
{
    // The sentence is only stored here; the home page picks it up when ShowPage rebuilds it.
    _pendingFix = said;
    _pendingBook = book;
    ShowPage("home");
    Activate();
}

// A hint in the strip at the foot of the card: says what to do.
void ShowHint(string text)
{
    // Hints only show when the strip exists, that is, after the home page has been built.
    if (_remember is null) return;
    var r = _remember;
    r.Controls.Clear();
    r.Tag = "hint";
    var l = _l.Text(text, 10, color: _l.AccentInk, width: r.Width - _l.P(24));
    l.BackColor = _l.AccentSoft;
    r.Controls.Add(l);
    l.Location = new Point(L.Rtl ? r.Width - _l.P(12) - l.PreferredSize.Width : _l.P(12),
        (r.Height - l.PreferredSize.Height) / 2);
    r.Visible = true;
}

// Copy and Insert: what the card holds goes to the clipboard, or is typed where the person was.
void CopyPad() { Typer.SetClipboard(_pad!.Box.Text); ShowHint(T("Copied")); }
void InsertPad() => _app.InsertAgain(_pad!.Box.Text, PreviousWindow);

// Clear bar and the count, after every change.
void PadButtons()
{
// This runs from TextChanged and at page build, so every control it touches may not exist yet or
// may belong to a disposed page.
if (_pad == null || _pad.Box.IsDisposed || _copy == null || _insert == null || _clear == null || _padCount == null) return;
// Whitespace alone counts as empty: Copy and Insert stay disabled and Clear stays hidden.
bool any = _pad.Box.Text.Trim().Length > 0;
_copy.Enabled = _insert.Enabled = any;
_clear.Visible = any;
// The count; empty when there are no words.
int n = UsageStats.CountWords(_pad.Box.Text);
_padCount.Text = any ? string.Format(T(n == 1 ? "{0} word" : "{0} words"), n) : "";
_padCount.Visible = any;
// Just before Clear, mirrored when the page reads right to left.
int pw = _pad.Frame.Width;
int cw = _padCount.PreferredSize.Width;
// The count's right edge sits 8 pixels before Clear, which itself sits 18 pixels from the card's
// trailing edge.
int slot = pw - _l.P(18) - (_clear.Width + _l.P(8)) - cw;
// In right-to-left layout the slot measured from the left becomes the same distance from the
// right.
_padCount.Location = new Point(L.Rtl ? pw - slot - cw : slot, _clear.Top + (_clear.Height - _padCount.PreferredSize.Height) / 2);
}

void Go()
{
if (_pad == null) return;
// A new try resets state only when dictation is not running; pressing the mic while busy just
// toggles dictation off and keeps the current state.
if (!_app.Busy)
{
    _try.Reset();
    _padTarget = true; _padDictated = null; _fixing = false;
    if (_remember != null) _remember.Visible = false;
}
Activate();
_pad.Box.Focus();
// The caret goes to the end so dictated words are added after what is already in the box.
_pad.Box.SelectionStart = _pad.Box.TextLength;
// A box that already has words gets more words: no clearing first.
_app.ToggleDictation(english: false);
}

void OnPartial(string text) { if (_padTarget) _try.Partial(text); }

/// <summary>
/// Typed text counts only while this window has focus, so words typed into another app are not fed
/// into the try.
/// </summary>
void OnTyped(string text) { if (_padTarget && ContainsFocus) _try.TypedText(text); }

void OnEnded()
{
// The flag is cleared on every exit, so a dictation that ends after the page is gone does not
// leave the pad marked as target.
if (!_padTarget || _pad == null || _pad.Box.IsDisposed) { _padTarget = false; return; }
_padTarget = false;
// This records what dictation produced, so that Live() can tell later edits apart from it.
_padDictated = _pad.Box.Text;
Live();
}
}
