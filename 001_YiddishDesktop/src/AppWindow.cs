/*
 * The account page of the app window lets a person sign in with a phone code, see their free-month
 * status, enter who told them about the app, copy an invite code and send pictures of a group
 * post. The account info is fetched once and kept in _me, and _meLoading stops a second fetch.
 * Each change redraws the page through RefreshPage, so notes (_accNote), the post form flag
 * (_posting), the chosen pictures (_pictures) and the typed post fields (_postDraft) are kept in
 * fields to survive the redraw. Say updates the note label in place when it can and otherwise
 * redraws the page. AccountWords turns the server's result codes into sentences and sometimes an
 * extra button.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using YiddishDesktop.Core;
using Timer = System.Windows.Forms.Timer;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    public nint PreviousWindow;
    public bool AllowClose;

    private readonly IAppHost _app;
    private bool _placed;
    private Size _laid;
    private Control? _scrollTo;
    private Control? _focusContact;

    public static Action<string>? Trace;

    private Panel _tail = null!;

    private const int WM_SETREDRAW = 11;

    /// <summary>
    /// Set once a code has been sent. PageSignIn shows the code card only while this is non-null,
    /// and signing out clears it.
    /// </summary>
    private string? _challenge;
    /// <summary>
    /// Refills the phone field each time the sign-in page is drawn.
    /// </summary>
    private string? _phone;
    /// <summary>
    /// A note waiting for the next draw. PageAccount and PageSignIn show it once, then set it back
    /// to null.
    /// </summary>
    private string? _accNote;
    /// <summary>
    /// When this is "not_sent", the sign-in page adds a button to try the other way of sending.
    /// _codeByCall picks the wording of that button and of the code card.
    /// </summary>
    private string? _codeFail;
    private bool _codeByCall;
    /// <summary>
    /// Cached account info. Null means the next draw of the account page fetches it again.
    /// </summary>
    private AccountInfo? _me;
    /// <summary>
    /// True while a fetch is running, so redraws during the wait do not start another LoadMe.
    /// </summary>
    private bool _meLoading;
    private bool _posting;
    /// <summary>
    /// The note label of the page now on screen. Say writes into it directly when it is still on
    /// that page.
    /// </summary>
    private Label? _accSay;

    private Pad? _pad;
    private MicButton? _mic;
    private Label? _micLabel;
    private Label? _padCount;
    private Pill? _copy;
    private Pill? _insert;
    private Pill? _clear;
    private Panel? _remember;
    private Panel? _tryBox;
    private StatePill? _state;
    private bool _wasBusy;
    private bool _padTarget;
    private string? _padDictated;
    private string? _pendingFix;
    private bool _fixing;
    private bool _contactFocus;
    private IReadOnlyList<KeptPiece>? _pendingBook;
    private IReadOnlyList<KeptPiece>? _fixBook;
    private string? _fixSaid;
    private string? _editingWrong;
    private (string, string, string)? _prefill;
    private bool _focusAdd;
    private (string, Action)? _pendingToast;
    private Toast? _toast;
    private Panel? _toastBar;
    private bool _clearAsked;
    private Label? _minuteLine;
    private Action? _historyFill;
    private TextBox? _practice;
    private bool _practiceTarget;
    private bool _logOpen;
    private bool _scrollToLog;
    private bool _contactBad;
    private Panel? _tabRow;
    private DateTime? _forgetAt;
    private FlowLayoutPanel? _forgetBox;
    private List<string>? _micShown;
    private ComboBox? _micCombo;
    private long _micLookAt;
    private Label? _betterState;
    private LevelBar? _micLevel;
    private volatile bool _testing;
    private volatile float _testRms;
    private byte[]? _lastTestWav;
    private string? _justSaved;
    private static readonly KeyStyle[] KeyStyles = [KeyStyle.Both, KeyStyle.Tap, KeyStyle.Hold, KeyStyle.DoubleTap];
    private int _capsW;
    private Label? _howLine;
    private Pill? _backDefaults;
    private FlowLayoutPanel? _styleChips;
    private FlowLayoutPanel? _openMsg;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int value, int size);

    [DllImport("user32.dll")]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern bool RedrawWindow(nint hWnd, nint rect, nint rgn, uint flags);

    /// <summary>
    /// Say something where the man is reading on the account page, in place when we can.
    /// </summary>
    private void Say(string note, Control? focus = null)
    {
        // The label must still exist, sit in the current page box and belong to the account page.
        // If any of these fails, the note is stored and the whole page is redrawn, where it shows
        // in a new label.
        if (_accSay is { IsDisposed: false } say && say.Parent == _pageBox && _page == "account")
        {
            // The focus callback is passed only when a control was given, so a plain note moves no
            // focus.
            InPlace(() => { say.Text = note; say.Visible = true; }, focus is null ? null : () => focus);
            return;
        }
        _accNote = note;
        RefreshAccount();
    }

    private void RefreshAccount()
    {
        if (_page == "account") RefreshPage();
    }

    private void PageAccount(int w)
    {
        var token = _app.AccountToken;
        // Without a token, the sign-in page is drawn instead.
        if (token is null) { PageSignIn(w); return; }
        Title("Your free month");
        // Until the info arrives, only a "Checking…" line shows. LoadMe redraws the page when the
        // fetch finishes.
        if (_me is null)
        {
            _pageBox.Controls.Add(_l.Text(T("Checking…"), 10.5f, color: _l.Ink2, width: w, bottom: 8));
            if (!_meLoading) _ = LoadMe(token);
            return;
        }
        var me = _me;

        var status = AddCard(w);
        // The unlimited card shows only while the end date is still in the future. Otherwise the
        // page shows the earn-a-month text with the free minutes left, or a general line when
        // Usage is null.
        if (me.UnlimitedUntil is { } until && until > DateTimeOffset.Now)
        {
            status.Controls.Add(_l.Text(string.Format(T("Unlimited until {0}"), until.ToLocalTime().ToString("d MMMM yyyy")), 15f, true, _l.Ink, status.Inner, bottom: 2));
            // DaysLeft is raised to at least 1, so a value of 0 on the last day reads "1 days
            // left".
            status.Controls.Add(_l.Text(string.Format(T("{0} days left. Talk as much as you like, up to 4 hours a day."), Math.Max(me.DaysLeft, 1)), 10.5f, color: _l.Ink2, width: status.Inner));
        }
        else
        {
            status.Controls.Add(_l.Text(T("Earn a free month"), 15f, true, _l.Ink, status.Inner, bottom: 2));
            status.Controls.Add(_l.Text(_app.Usage is { } u ? string.Format(T("Meanwhile you have {0} free minutes left."), u.FreeMinutesLeft) : T("Invite friends or post in a group, and talk without counting minutes."), 10.5f, color: _l.Ink2, width: status.Inner));
        }
        if (me.Grants.Count > 0)
        {
            status.Controls.Add(_l.Text(string.Format(T("Months you earned: {0} of {1}"), me.MonthsEarned, me.MonthsCap), 10f, true, _l.Ink, status.Inner, 10, 2));
            // At most ten grants are listed. A grant's end date is added only when it has one.
            foreach (var g in me.Grants.Take(10))
                status.Controls.Add(_l.Text($"{g.Days} {T("days")} · {T(GrantWord(g.Source))}{(g.EndsAt is { } ge ? " · " + string.Format(T("until {0}"), ge.ToLocalTime().ToString("d MMM yyyy")) : "")}", 9.5f, color: _l.Ink2, width: status.Inner));
        }

        if (_app.S.AskWhoTold)
        {
            var who = AddCard(w, "Who told you about Yiddish Tools?", "Their code, or their phone number. They get a month too when you pay, or when 5 friends sign in.");
            var f = Field(Math.Min(who.Inner, _l.P(360)), "Code or phone");
            who.Controls.Add(_l.Row(who.Inner, f, new Pill(_l, T("Save"), Pill.Kind.Primary, async () =>
            {
                if (string.IsNullOrWhiteSpace(f.Box.Text)) return;
                var res = await _app.Accounts.InvitedByAsync(token, f.Box.Text);
                // The question goes away after a success or the codes "already" and
                // "window_closed". Any other failure, such as "offline", leaves it to be asked
                // again.
                _app.S.AskWhoTold = !(res.Ok || res.Code is "already" or "window_closed");
                _app.S.Save();
                // On success, Value decides between the "we noted who told you" thanks and a plain
                // thanks. A failure shows the AccountWords sentence.
                _accNote = res.Ok ? (res.Value ? T("Thank you — we noted who told you.") : T("Thank you.")) : AccountWords(res.Code, res.RetryAfter).Msg;
                RefreshAccount();
            }), new Pill(_l, T("Skip"), Pill.Kind.Quiet, () => { _app.S.AskWhoTold = false; _app.S.Save(); InPlace(() => who.Visible = false, () => who); })));
        }

        // The invite card needs invites turned on and a non-empty code.
        if (me.InviteOn && me.Code != "")
        {
            var inv = AddCard(w, "Invite friends, get a month", string.Format(T("When {0} friends sign in with their phone, you get a free month. So far: {1} of {0}."), me.FriendsPerMonth, me.FriendsTowardNext));
            inv.Controls.Add(_l.Text(string.Format(T("Your code: {0}"), me.Code), 15f, true, _l.Ink, inv.Inner, 2, 2));
            inv.Controls.Add(_l.Text(T("Your friends type it when they sign in, under \"Who told you about Yiddish Tools?\" Your phone number works too."), 10f, color: _l.Ink2, width: inv.Inner, bottom: 4));
            inv.Controls.Add(_l.Row(inv.Inner, new Pill(_l, T("Copy the code"), Pill.Kind.Primary, () => { Typer.SetClipboard(me.Code); Say(T("The code is copied.")); })));
        }

        // The post card is drawn only while posts are on and no month has been earned by a post
        // yet.
        if (me.PostsOn && !me.HasPostMonth)
        {
            var post = AddCard(w, "Post in a group, get a month", "Post about Yiddish Tools in a WhatsApp group of 100 people or more, then show us. We add your month once we see it.");
            var ready = T("Talk Yiddish and it types, in any program: Yiddish Desktop.") + (me.Code != "" ? " " + string.Format(T("Ask me for my code: {0}"), me.Code) : "");
            // A pending post replaces the buttons with a waiting line, so a second post cannot be
            // started while one is being looked at.
            if (me.Posts.Any(p => p.Status == "pending"))
                post.Controls.Add(_l.Text(T("We're looking at your post. Your month is added once it is approved."), 10.5f, true, _l.Ink, post.Inner, 4));
            else if (!_posting)
                post.Controls.Add(_l.Row(post.Inner, new Pill(_l, T("Copy a ready message"), Pill.Kind.Secondary, () => { Typer.SetClipboard(ready); Say(T("The message is copied. Paste it in the group.")); }),
                    new Pill(_l, T("I posted it"), Pill.Kind.Primary, () => { _posting = true; _pictures.Clear(); _postDraft = new[] { "", "", "" }; RefreshPage(); })));
            else
                PostForm(post, token);
            // Up to three posts that were already decided are listed under the card, each with its
            // group name when there is one.
            foreach (var h in me.Posts.Where(p => p.Status != "pending").Take(3))
                post.Controls.Add(_l.Text((h.Group != "" ? h.Group + " · " : "") + (h.Status == "approved" ? T("Approved — your month is added.") : T("Not this time:") + " " + T(DeclineWord(h.DeclineReason))), 9.5f, false, _l.Ink2, post.Inner, 4));
        }

        // The note label is rebuilt on every draw. It is hidden when there is no note, and the
        // note is used only once.
        _accSay = _l.Text(_accNote ?? "", 10.5f, true, _l.Ink, w, 4, 4);
        _accSay.Visible = _accNote is not null;
        _pageBox.Controls.Add(_accSay);
        _accNote = null;

        // Refresh drops the cache so the page fetches the info again. Sign out also clears
        // _challenge, so the sign-in page starts again at the phone field.
        _pageBox.Controls.Add(_l.Row(w, new Pill(_l, T("Refresh"), Pill.Kind.Quiet, () => { _me = null; RefreshPage(); }),
            new Pill(_l, T("Sign out"), Pill.Kind.Quiet, async () => { await _app.SignOutNow(); _me = null; _challenge = null; ShowPage("account"); })));
    }

    private void PostForm(Card pc, string token)
    {
        pc.Controls.Add(_l.Text(T("1. Add 1 to 3 pictures: your message in the chat, and the group's info page where the number of members shows. Crop out other people's names and phone numbers."), 10f, false, _l.Ink, pc.Inner, 6, 4));
        // Both buttons are declared first so the Send handler can turn both off while uploading.
        Pill? add = null, send = null;
        pc.Controls.Add(_l.Row(pc.Inner, add = new Pill(_l, AddLine(), Pill.Kind.Secondary, () => { _ = AddPicture(); })));
        var group = Field(Math.Min(pc.Inner, _l.P(420)), "2. The group's name, as it shows in WhatsApp", true);
        var members = Field(Math.Min(pc.Inner, _l.P(200)), "3. How many members");
        var link = Field(Math.Min(pc.Inner, _l.P(420)), "4. A link to the post, if you have one (not needed)");
        pc.Controls.Add(group); pc.Controls.Add(members); pc.Controls.Add(link);
        // What was typed stays with the page, so adding a picture does not throw it away
        var drafts = new[] { group, members, link };
        // n is a copy for each loop turn so every handler saves its own field. Saved text is put
        // back first, and each change is stored in _postDraft so a redraw after adding a picture
        // keeps it.
        for (var k = 0; k < 3; k++) { var n = k; if (_postDraft is not null) drafts[n].Box.Text = _postDraft[n]; drafts[n].Box.TextChanged += (_, _) => SaveDraft(n, drafts[n].Box.Text); }
        // Send looks primary only once a picture is added, and it does nothing while the list is
        // empty.
        var ok = _pictures.Count > 0;
        pc.Controls.Add(_l.Row(pc.Inner, send = new Pill(_l, T("Send"), ok ? Pill.Kind.Primary : Pill.Kind.Secondary, async () =>
        {
            if (_pictures.Count == 0) return;
            int m;
            // The first run of digits is read as the count. For example "about 250 people" gives
            // 250. Text with no digits gives an empty match, TryParse fails, and the note asks for
            // a number and moves focus to that field.
            if (!int.TryParse(System.Text.RegularExpressions.Regex.Match(members.Box.Text, @"\d+").Value, out m) || m <= 0)
            { Say(T("How many members the group has, as a number."), members.Box); return; }
            // Both buttons are turned off during the upload so the post cannot be sent twice or
            // changed mid-send.
            send!.Enabled = add!.Enabled = false;
            var r = await _app.Accounts.PostAsync(token, [.. _pictures], group.Box.Text, m, link.Box.Text);
            // After any answer the form closes and the pictures and draft are dropped. Clearing
            // _me makes the redraw fetch the info again, so a post that went through can show as
            // pending.
            _posting = false; _pictures.Clear(); _postDraft = null;
            Say(r.Ok ? T("Sent. We will look at it and tell you.") : AccountWords(r.Code, r.RetryAfter).Msg);
            _me = null; RefreshPage();
        }), new Pill(_l, T("Not now"), Pill.Kind.Quiet, () => { _posting = false; _pictures.Clear(); _postDraft = null; RefreshPage(); })));

        // The label changes with the count: none, one, or two pictures chosen.
        string AddLine() => _pictures.Count == 0 ? T("Add a picture…") : (_pictures.Count == 1 ? T("Add another picture…") : T("Add another picture (or two)"));

        void SaveDraft(int k, string v)
        {
            _postDraft ??= new[] { "", "", "" };
            _postDraft[k] = v;
        }
    }

    /// <summary>One more picture for the post, picked by the person; the form is drawn again with it.</summary>
    private async Task AddPicture()
    {
        // The server takes 1 to 3 pictures, so a fourth is not offered.
        if (_pictures.Count >= 3) return;
        // Both halves of the filter hold the same pattern list, so the pattern list is also the
        // text shown in the dialog.
        using var pick = new OpenFileDialog { Filter = "*.png;*.jpg;*.jpeg;*.webp;*.gif;*.bmp|*.png;*.jpg;*.jpeg;*.webp;*.gif;*.bmp", Title = T("Add a picture…") };
        if (pick.ShowDialog(this) != DialogResult.OK) return;
        // Scaling a big photo down takes a moment, so it is done off the window's thread.
        var path = pick.FileName;
        var pic = await Task.Run(() => Picture(path));
        // Picture returns null when the image cannot be read or cannot be made small enough.
        if (pic is null) { Say(T("Please use a smaller picture (a phone screenshot works well).")); return; }
        _pictures.Add(pic);
        RefreshPage();
    }

    private static byte[]? Picture(string path)
    {
        try
        {
            var raw = File.ReadAllBytes(path);
            var ext = Path.GetExtension(path).ToLowerInvariant();
            // A PNG, JPEG or WebP file of at most 1,400,000 bytes is sent as it is. GIF, BMP and
            // larger files are scaled and saved again as JPEG.
            if (raw.Length <= 1_400_000 && ext is ".png" or ".jpg" or ".jpeg" or ".webp") return raw;
            using var img = Image.FromFile(path);
            // The longest side is brought down to 2000 pixels and never enlarged. For example,
            // 4000×3000 gives a scale of 0.5 and becomes 2000×1500, while 1200×800 keeps a scale
            // of 1.0.
            var scale = Math.Min(1.0, 2000.0 / Math.Max(img.Width, img.Height));
            using var small = new Bitmap(img, new Size(Math.Max(1, (int)(img.Width * scale)), Math.Max(1, (int)(img.Height * scale))));
            var jpg = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
            // Quality steps down from 85 to 70 to 55, and the first result under the size limit is
            // returned. If none fits, the loop ends and the method returns null.
            foreach (long q in new long[] { 85, 70, 55 })
            {
                using var ms = new MemoryStream();
                using var p = new System.Drawing.Imaging.EncoderParameters(1);
                p.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, q);
                small.Save(ms, jpg, p);
                if (ms.Length <= 1_400_000) return ms.ToArray();
            }
        }
        catch (Exception ex) { Log.Write("picture: " + ex.GetType().Name); }
        // Errors are logged by type name only, and null is returned as for a picture that is too
        // big.
        return null;
    }

    private async Task LoadMe(string token)
    {
        _meLoading = true;
        var res = await _app.Accounts.MeAsync(token);
        _meLoading = false;
        // The window may have closed while the fetch was running, so nothing is touched then.
        if (IsDisposed) return;
        if (res.Ok) _me = res.Value;
        else if (res.Code == "sign_in") { await _app.SignOutNow(); _accNote = T("Please sign in again. Your free month stays with your phone number."); }
        else _me = null;
        // The page is redrawn only if the person is still on the account page.
        if (_page == "account")
        {
            // Other failures draw the problem page instead of a redraw, because a redraw would see
            // _me as null and start a fetch again.
            if (_me is null && res.Code != "sign_in") ShowAccountProblem(res.Code, res.RetryAfter);
            else RefreshPage();
        }
    }


    private void ShowAccountProblem(string code, int retry)
    {
        // The page box is emptied first, so the problem message replaces the "Checking…" line.
        _pageBox.Controls.Clear();
        Title("Your free month");
        var (msg, extra) = AccountWords(code, retry);
        _pageBox.Controls.Add(_l.Text(msg, 11f, true, _l.Ink, ContentW, bottom: 8));
        // Try again clears the cache so the next draw fetches again. The second button is the
        // extra one from AccountWords, or a contact button when there is none.
        _pageBox.Controls.Add(_l.Row(ContentW, new Pill(_l, T("Try again"), Pill.Kind.Primary, () => { _me = null; RefreshPage(); }),
            extra ?? new Pill(_l, T("Contact support"), Pill.Kind.Secondary, () => _app.ContactSupport())));
    }

    private void PageSignIn(int w)
    {
        Title("Get a free month", "Sign in with your phone number. No password, nothing to remember.");
        var card = AddCard(w, "Your phone number");
        var phone = Field(Math.Min(card.Inner, _l.P(300)), "For example 845 555 0150");
        phone.Box.Text = _phone ?? "";
        card.Controls.Add(phone);
        card.Controls.Add(_l.Row(card.Inner, new Pill(_l, T("Text me a code"), Pill.Kind.Primary, SendText), new Pill(_l, T("Call me with the code"), Pill.Kind.Secondary, SendCall)));
        // After a "not_sent" failure, a button offers the other way: a text if the last try was a
        // call, or a call if it was a text.
        if (_codeFail == "not_sent")
            card.Controls.Add(_l.Row(card.Inner, new Pill(_l, T(_codeByCall ? "Text me instead" : "Call me with the code"), Pill.Kind.Primary, SendOther)));

        // The challenge is read once so the Sign in handler uses the value that was current when
        // the page was drawn.
        string? ch = _challenge;
        void SendText() => _ = StartPhone(phone, false);
        void SendCall() => _ = StartPhone(phone, true);
        void SendOther() => _ = StartPhone(phone, !_codeByCall);

        // The code card shows only after a code was asked for. Its hint follows whether the last
        // send was by call or by text.
        if (ch != null)
        {
            var box = AddCard(w, "The code", T(_codeByCall ? "Type the code you heard on the call." : "Type the code from the text message."));
            var code = Field(Math.Min(box.Inner, _l.P(200)), "6 digits");
            var name = Field(Math.Min(box.Inner, _l.P(360)), "Your name (not needed)", true);
            var who = Field(Math.Min(box.Inner, _l.P(360)), "Who told you about Yiddish Tools? Their code or phone (not needed)");
            box.Controls.Add(code); box.Controls.Add(name); box.Controls.Add(who);
            // Verify checks the code with the server and says how it went in the account note.
            box.Controls.Add(_l.Row(box.Inner, new Pill(_l, T("Sign in"), Pill.Kind.Primary, () => Verify(ch, code, name, who)), new Pill(_l, T("Send a new code"), Pill.Kind.Quiet, () => SendCall())));
            // The cursor starts in the code field, since typing the code is the next step.
            code.Box.Focus();
        }

        _accSay = _l.Text(_accNote ?? "", 10.5f, true, _l.Ink, w, 4, 4);
        _accSay.Visible = _accNote is not null;
        _pageBox.Controls.Add(_accSay);
        _accNote = null;
        _pageBox.Controls.Add(_l.Text(T("We use your number only to sign you in and to count your free months. The code message says: never give this code to anyone."), 9f, false, _l.Ink2, w, 8));
    }

    /// <summary>
    /// Any source not listed here is shown as a gift. The caller passes the returned words through
    /// T.
    /// </summary>
    private static string GrantWord(string source) => source switch
    {
        "paid_friend" => "a friend joined",
        "five_friends" => "5 friends signed in",
        "post" => "your post",
        _ => "a gift from us",
    };

    /// <summary>
    /// Any reason not listed here asks the person to try another post.
    /// </summary>
    private static string DeclineWord(string reason) => reason switch
    {
        "under_100" => "the group has fewer than 100 members.",
        "not_public" => "it wasn't a group post.",
        "no_code" => "we didn't see your link or code in it.",
        "not_about_us" => "the post wasn't about Yiddish Tools.",
        "unreadable" => "we couldn't read the picture.",
        _ => "please try another post.",
    };

    /// <summary>
    /// Some results add a button: a contact button for closed or staff accounts and for unknown
    /// codes, or a copy-the-request button when a filter blocks the connection.
    /// </summary>
    private (string Msg, Pill? Extra) AccountWords(string code, int retry) => code switch
    {
        "bad_phone" => (T("Please check the number: 10 digits, like 845 555 0150."), null),
        "country" => (T("Codes go to US and Canada numbers."), null),
        "try_later" => (string.Format(T("Please wait {0} minutes, then ask for a new code."), Math.Max(1, (retry + 59) / 60)), null),
        "not_sent" => (T("The text didn't go through. We can call you with the code instead."), null),
        "bad_code" => (T("That code doesn't match. Please type it again."), null),
        "expired" or "locked" => (T("Let's send you a new code."), null),
        "account_closed" or "staff_account" => (T("This number signs in another way. Please contact us and we'll help."), new Pill(_l, T("Contact support"), Pill.Kind.Secondary, () => _app.ContactSupport())),
        "not_open" => (T("Sign-in works with test numbers (555-01xx) for now."), null),
        "sign_in" => (T("Please sign in again. Your free month stays with your phone number."), null),
        "already_have" => (T("You already got your month for a post. Invite friends for more months."), null),
        "waiting" => (T("We're still looking at your last post."), null),
        "picture_used" => (T("That picture was sent before. Please send a new one."), null),
        "pictures" or "picture_twice" => (T("Please add 1 to 3 different pictures."), null),
        "picture_size" or "picture_type" => (T("Please use a smaller picture (a phone screenshot works well)."), null),
        "link" => (T("That link doesn't open. You can leave it empty."), null),
        "posts_off" => (T("Invite friends to earn your month."), null),
        "offline" => (T("We can't connect — check the internet."), null),
        "blocked" => (T("Your internet filter may be stopping it. Ask your filter company to allow it."), new Pill(_l, T("Copy the request"), Pill.Kind.Secondary, () => _app.CopyFilterRequest())),
        _ => (T("Something went wrong on our side. Please try again."), new Pill(_l, T("Contact support"), Pill.Kind.Secondary, () => _app.ContactSupport())),
    };

    private static string T(string en) => L.T(en);
}
