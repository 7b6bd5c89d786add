/*
 * Builds a movable options panel whose rows pair a caption with either two mutually exclusive
 * buttons or a 0-100 volume slider, followed by a language dropdown. Button clicks write a value
 * into the static Settings and mostly save it at once through SetOption. Sliders write while being
 * dragged and save on mouse release. No chosen state is cached in the dialog: before each draw,
 * RefreshToggles repaints every toggle from Settings and each slider recomputes its fill and knob.
 * Picking a language saves it, reloads the language file and tells the server when connected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ClientPackets;
using Client.MirControls;
using Client.MirGraphics;
using Client.MirNetwork;
using Client.MirScenes;
using Client.MirSounds;
using C = ClientPackets;

namespace Client.MirScenes.Dialogs
{
    /// <summary>
    /// Every child control is created in the constructor and parented to this dialog, except each
    /// slider fill, which sits inside its track.
    /// </summary>
    public sealed class OptionDialog : MirControl
    {
        /// <summary>
        /// Alpha 235 leaves the panel slightly see-through, while the other colours are opaque.
        /// MouseEnter compares against SelectedColour so that a highlighted button is never given
        /// the hover colour.
        /// </summary>
        private static readonly Color PanelColour = Color.FromArgb(235, 20, 20, 24);
        private static readonly Color ButtonColour = Color.FromArgb(255, 55, 50, 40);
        private static readonly Color ButtonHoverColour = Color.FromArgb(255, 90, 80, 55);
        private static readonly Color SelectedColour = Color.FromArgb(255, 150, 115, 30);
        private static readonly Color SliderFillColour = Color.FromArgb(255, 230, 190, 60);
        private static readonly Color SliderKnobColour = Color.FromArgb(255, 255, 240, 200);
        private static readonly Color TextColour = Color.FromArgb(255, 255, 220, 180);
        private static readonly Color BorderGold = Color.FromArgb(255, 120, 100, 60);

        /// <summary>Display order in the language dropdown.</summary>
        private static readonly ClientLanguage[] SupportedLanguages =
        {
            ClientLanguage.English,
            ClientLanguage.Chinese,
            ClientLanguage.Spanish,
            ClientLanguage.French,
            ClientLanguage.German,
            ClientLanguage.Italian
        };

        /// <summary>
        /// Toggle buttons come in pairs, one pair per row. RefreshToggles highlights one of each
        /// pair from the matching Settings flag.
        /// </summary>
        private MirLabel _skillTilde;
        private MirLabel _skillCtrl;
        private MirLabel _skillBarOn;
        private MirLabel _skillBarOff;
        private MirLabel _effectOn;
        private MirLabel _effectOff;
        private MirLabel _dropOn;
        private MirLabel _dropOff;
        private MirLabel _nameOn;
        private MirLabel _nameOff;
        private MirLabel _hpOn;
        private MirLabel _hpOff;
        private MirLabel _hideOn;
        private MirLabel _hideOff;
        private MirLabel _groupPanelOn;
        private MirLabel _groupPanelOff;

        /// <summary>Proportional fill controls for the volume sliders.</summary>
        private MirControl _soundFill;
        private MirControl _musicFill;

        /// <summary>
        /// Items are added in SupportedLanguages order, so an item index maps directly to a
        /// language.
        /// </summary>
        public MirDropDownBox LanguageDropDown;

        public OptionDialog()
        {
            Size = new Size(430, 402);
            BackColour = PanelColour;
            DrawControlTexture = true;
            Border = true;
            BorderColour = BorderGold;
            Movable = true;
            Sort = true;
            // Centres the panel on the configured screen size. With 1024x768 this gives (297,
            // 183).
            Location = new Point((Settings.ScreenWidth - Size.Width) / 2, (Settings.ScreenHeight - Size.Height) / 2);

            // Repaints toggle colours from Settings on every draw, so Settings changed by other
            // code still show correctly.
            BeforeDraw += (o, e) => RefreshToggles();

            MirLabel title = new MirLabel
            {
                Parent = this,
                Location = new Point(0, 4),
                Size = new Size(Size.Width, 20),
                Text = "Options",
                Font = new Font(Settings.FontName, 10F, FontStyle.Bold),
                ForeColour = TextColour,
                OutLineColour = Color.Black,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                NotControl = true
            };

            // The close button only hides the panel; nothing is disposed, so the controls and
            // handlers remain for the next show.
            MirLabel closeButton = CreateButton("X", new Point(Size.Width - 28, 4), new Size(20, 18));
            closeButton.Click += (o, e) => Hide();

            // Rows stack 30 px apart from 36, which puts the language row at 336, within the 402
            // px height.
            int y = 36;
            _skillTilde = AddRow("Skill Mode", y, "~", out _skillCtrl, "Ctrl");
            // Tilde passes false and Ctrl passes true straight to GameScene.ChangeSkillMode.
            // Nothing is saved here.
            _skillTilde.Click += (o, e) => SetSkillMode(false);
            _skillCtrl.Click += (o, e) => SetSkillMode(true);

            y += 30;
            _skillBarOn = AddRow("Skill Bar", y, "On", out _skillBarOff, "Off");
            _skillBarOn.Click += (o, e) => SetOption(() => Settings.SkillBar = true);
            _skillBarOff.Click += (o, e) => SetOption(() => Settings.SkillBar = false);

            y += 30;
            _effectOn = AddRow("Effects", y, "On", out _effectOff, "Off");
            _effectOn.Click += (o, e) => SetOption(() => Settings.Effect = true);
            _effectOff.Click += (o, e) => SetOption(() => Settings.Effect = false);

            y += 30;
            _dropOn = AddRow("Drop View", y, "On", out _dropOff, "Off");
            _dropOn.Click += (o, e) => SetOption(() => Settings.DropView = true);
            _dropOff.Click += (o, e) => SetOption(() => Settings.DropView = false);

            y += 30;
            _nameOn = AddRow("Name View", y, "On", out _nameOff, "Off");
            _nameOn.Click += (o, e) => SetOption(() => Settings.NameView = true);
            _nameOff.Click += (o, e) => SetOption(() => Settings.NameView = false);

            y += 30;
            // HP/MP rows are labelled 1 and 2 rather than On/Off, and mode 1 means HPView is true.
            // Each click also posts a hint line to chat.
            _hpOn = AddRow("HP/MP View", y, "1", out _hpOff, "2");
            _hpOn.Click += (o, e) =>
            {
                SetOption(() => Settings.HPView = true);
                GameScene.Scene.ChatDialog.ReceiveChat("[HP/MP Mode 1]", ChatType.Hint);
            };
            _hpOff.Click += (o, e) =>
            {
                SetOption(() => Settings.HPView = false);
                GameScene.Scene.ChatDialog.ReceiveChat("[HP/MP Mode 2]", ChatType.Hint);
            };

            y += 30;
            // Sound volume is only stored, and saved on release. Nothing in this dialog pushes it
            // to a playing sound.
            _soundFill = AddSlider("Sound Vol", y, () => Settings.Volume, v => Settings.Volume = v, PersistOptions);

            y += 30;
            // Music runs ApplyMusicVolume before saving.
            _musicFill = AddSlider("Music Vol", y, () => Settings.MusicVolume, v => Settings.MusicVolume = v, () =>
            {
                ApplyMusicVolume();
                PersistOptions();
            });

            y += 30;
            _hideOn = AddRow("Hide Profession Buffs", y, "On", out _hideOff, "Off");
            // SetHideProfessionBuffs skips the save when the value is already set.
            _hideOn.Click += (o, e) => SetHideProfessionBuffs(true);
            _hideOff.Click += (o, e) => SetHideProfessionBuffs(false);

            y += 30;
            _groupPanelOn = AddRow("Group Panel", y, "On", out _groupPanelOff, "Off");
            _groupPanelOn.Click += (o, e) =>
            {
                SetOption(() => Settings.GroupPanel = true);
                // The null-conditional calls let the setting be saved even when there is no scene
                // or group panel.
                GameScene.Scene?.GroupStatusPanel?.ApplyVisibility();
            };
            _groupPanelOff.Click += (o, e) =>
            {
                SetOption(() => Settings.GroupPanel = false);
                GameScene.Scene?.GroupStatusPanel?.ApplyVisibility();
            };

            y += 30;
            MirLabel languageLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(16, y),
                Size = new Size(190, 22),
                Text = "Language",
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = TextColour,
                DrawFormat = TextFormatFlags.VerticalCenter,
                NotControl = true
            };
            LanguageDropDown = new MirDropDownBox
            {
                Parent = this,
                Location = new Point(210, y + 2),
                Size = new Size(180, 16),
                ForeColour = Color.White,
                Visible = true,
                Enabled = true
            };

            for (int i = 0; i < SupportedLanguages.Length; i++)
                LanguageDropDown.Items.Add(ClientLanguageCodes.ToDisplayName(SupportedLanguages[i]));

            // Array.IndexOf returns -1 when the saved language is not in SupportedLanguages, so
            // the dropdown can start with no valid selection.
            LanguageDropDown.SelectedIndex = Array.IndexOf(SupportedLanguages, Settings.Language);
            // Passes _WantedIndex to OnLanguageSelected, which range-checks it before use.
            LanguageDropDown.ValueChanged += (o, e) => OnLanguageSelected(LanguageDropDown._WantedIndex);
        }

        /// <summary>Adds a settings row: caption on the left, two option buttons on the right.
        /// Returns the LEFT button; the right one is written to <paramref name="right"/>.</summary>
        private MirLabel AddRow(string caption, int y, string leftText, out MirLabel right, string rightText)
        {
            MirLabel captionLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(16, y),
                Size = new Size(190, 22),
                Text = caption,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = TextColour,
                DrawFormat = TextFormatFlags.VerticalCenter,
                NotControl = true
            };

            // Buttons sit at x 210 and x 298, 80 px wide with an 8 px gap. The caller attaches the
            // click handlers.
            MirLabel left = CreateButton(leftText, new Point(210, y), new Size(80, 22));
            right = CreateButton(rightText, new Point(298, y), new Size(80, 22));
            return left;
        }

        /// <summary>Adds a 0-100 slider row: a filled track the player clicks or drags to set
        /// the value, with a knob marking the current spot. Returns the fill control, which
        /// resizes to the chosen proportion.</summary>
        private MirControl AddSlider(string caption, int y, Func<byte> get, Action<byte> set, Action released)
        {
            MirLabel captionLabel = new MirLabel
            {
                Parent = this,
                Location = new Point(16, y),
                Size = new Size(190, 22),
                Text = caption,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = TextColour,
                DrawFormat = TextFormatFlags.VerticalCenter,
                NotControl = true
            };

            // The track is 168 px wide. The fill inside it starts at x 1 and can grow to 166 px.
            MirControl track = new MirControl
            {
                Parent = this,
                Location = new Point(210, y + 5),
                Size = new Size(168, 12),
                BackColour = Color.FromArgb(255, 35, 32, 28),
                DrawControlTexture = true,
                Border = true,
                BorderColour = BorderGold
            };

            // Its location is relative to the track. It starts 1 px wide and is resized by apply
            // and by BeforeDraw.
            MirControl fill = new MirControl
            {
                Parent = track,
                Location = new Point(1, 1),
                Size = new Size(1, 10),
                BackColour = SliderFillColour,
                DrawControlTexture = true,
                NotControl = true
            };

            // The knob is parented to the dialog, so its x is in dialog coordinates, where the
            // track's left edge is at 210.
            MirControl knob = new MirControl
            {
                Parent = this,
                Location = new Point(210, y + 2),
                Size = new Size(6, 18),
                BackColour = SliderKnobColour,
                DrawControlTexture = true,
                Border = true,
                BorderColour = BorderGold,
                NotControl = true
            };

            // apply takes an x offset from the track's left edge, clamps it to 0..168, turns it
            // into a percentage and stores it via set. It then rereads the value via get to size
            // the fill and place the knob. Example: localX 84 gives 84/168*100 = 50; the fill
            // width is 166*0.5 = 83; the knob x is 211+83-3 = 291, which centres the 6 px knob on
            // the fill's end at 294.
            Action<int> apply = localX =>
            {
                if (localX < 0) localX = 0;
                if (localX > track.Size.Width) localX = track.Size.Width;

                // The cast truncates, so localX 1 gives 0.59 and stores 0, localX 167 stores 99,
                // and only 168 reaches 100.
                byte value = (byte)((double)localX / track.Size.Width * 100);
                set(value);

                // Rereading through get makes the visuals follow the stored value rather than the
                // raw mouse position.
                int width = (int)((track.Size.Width - 2) * (get() / 100.0));
                fill.Size = new Size(Math.Max(0, width), 10);
                knob.Location = new Point(211 + Math.Max(0, width) - 3, y + 2);
            };

            track.MouseDown += (o, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                // Converts the mouse position to track-local x by subtracting the track's
                // DisplayLocation.
                apply(e.Location.X - track.DisplayLocation.X);
            };

            track.MouseMove += (o, e) =>
            {
                // Dragging updates the value only while the left button is held and the track is
                // the active control.
                if (e.Button != MouseButtons.Left || ActiveControl != track) return;
                apply(e.Location.X - track.DisplayLocation.X);
            };

            // released runs on the track's MouseUp. Dragging writes Settings many times, but the
            // save happens here.
            if (released != null)
                track.MouseUp += (o, e) => released();

            // Each slider adds its own BeforeDraw handler to the dialog, repeating apply's layout
            // maths so that values changed elsewhere are shown.
            BeforeDraw += (o, e) =>
            {
                int width = (int)((track.Size.Width - 2) * (get() / 100.0));
                fill.Size = new Size(Math.Max(0, width), 10);
                knob.Location = new Point(211 + Math.Max(0, width) - 3, y + 2);
            };

            // Only the fill is returned, and the constructor keeps it in _soundFill or _musicFill.
            return fill;
        }

        /// <summary>
        /// Buttons are labels with a background, border and click sound. Their toggle colours are
        /// set by RefreshToggles.
        /// </summary>
        private MirLabel CreateButton(string text, Point location, Size size)
        {
            MirLabel button = new MirLabel
            {
                Parent = this,
                Location = location,
                Size = size,
                Text = text,
                Font = new Font(Settings.FontName, 8F, FontStyle.Bold),
                ForeColour = TextColour,
                BackColour = ButtonColour,
                Border = true,
                BorderColour = BorderGold,
                DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter,
                Sound = SoundList.ButtonA
            };

            // Hover colour goes only to buttons not painted as selected, so a highlighted toggle
            // keeps its highlight.
            button.MouseEnter += (o, e) =>
            {
                if (button.BackColour != SelectedColour)
                    button.BackColour = ButtonHoverColour;
            };
            // Leaving a button repaints every toggle from Settings, which puts toggle buttons back
            // to their selected or normal colour.
            button.MouseLeave += (o, e) => RefreshToggles();

            return button;
        }

        private static void PersistOptions()
        {
            Settings.Save();
        }

        /// <summary>
        /// Runs the Settings assignment and then saves, so each toggle click is persisted
        /// immediately.
        /// </summary>
        private static void SetOption(Action apply)
        {
            apply();
            PersistOptions();
        }

        private static void SetSkillMode(bool ctrl)
        {
            GameScene.Scene.ChangeSkillMode(ctrl);
        }

        private static void SetHideProfessionBuffs(bool hide)
        {
            // Returns early without saving when nothing would change.
            if (Settings.HideProfessionBuffs == hide)
                return;

            Settings.HideProfessionBuffs = hide;
            PersistOptions();
        }

        /// <summary>
        /// Each pair gets opposite states from one Settings flag, so one button per row is
        /// highlighted.
        /// </summary>
        private void RefreshToggles()
        {
            Paint(_skillTilde, Settings.SkillMode);
            Paint(_skillCtrl, !Settings.SkillMode);
            Paint(_skillBarOn, Settings.SkillBar);
            Paint(_skillBarOff, !Settings.SkillBar);
            Paint(_effectOn, Settings.Effect);
            Paint(_effectOff, !Settings.Effect);
            Paint(_dropOn, Settings.DropView);
            Paint(_dropOff, !Settings.DropView);
            Paint(_nameOn, Settings.NameView);
            Paint(_nameOff, !Settings.NameView);
            Paint(_hpOn, Settings.HPView);
            Paint(_hpOff, !Settings.HPView);
            Paint(_hideOn, Settings.HideProfessionBuffs);
            Paint(_hideOff, !Settings.HideProfessionBuffs);
            Paint(_groupPanelOn, Settings.GroupPanel);
            Paint(_groupPanelOff, !Settings.GroupPanel);
        }

        private static void Paint(MirLabel button, bool selected)
        {
            // The null guard covers calls made before a field is assigned, because the BeforeDraw
            // handler is attached before the buttons are built.
            if (button == null)
                return;

            button.BackColour = selected ? SelectedColour : ButtonColour;
            button.ForeColour = selected ? Color.White : TextColour;
        }

        private void OnLanguageSelected(int index)
        {
            // Out-of-range indexes, including -1, are ignored.
            if (index < 0 || index >= SupportedLanguages.Length)
                return;

            ClientLanguage picked = SupportedLanguages[index];
            // SelectedIndex is set even when the language is unchanged, which keeps the dropdown
            // in step with the pick.
            LanguageDropDown.SelectedIndex = index;
            if (picked == Settings.Language)
                return;

            // Stores, saves and reloads the language file first. The server is told only when
            // connected, so an offline change is saved locally but not sent.
            Settings.Language = picked;
            Settings.Save();
            Settings.LoadLanguageFile(picked);
            if (Network.Connected)
                Network.Enqueue(new C.SetLanguage
                {
                    Language = Settings.Language
                });

            // The chat hint is skipped when there is no scene or chat dialog.
            if (GameScene.Scene?.ChatDialog != null)
                GameScene.Scene.ChatDialog.ReceiveChat(
                    "[Language changed - some text will fully update after you relog.]", ChatType.Hint);
        }

        /// <summary>
        /// For bindings with a key set and a function value from 0 to 15, any binding needing Ctrl
        /// or tilde is switched to Ctrl only when Ctrl is true, and to tilde only otherwise.
        /// Bindings needing neither are untouched. Example: RequireTilde 1 with Ctrl true becomes
        /// RequireCtrl 1, RequireTilde 0.
        /// </summary>
        public void ToggleSkillButtons(bool Ctrl)
        {
            foreach (KeyBind key in CMain.InputKeys.Keylist)
            {
                if (key.Key == Keys.None || (int)key.function < 0 || (int)key.function > 15)
                    continue;

                if (key.RequireCtrl == 1 || key.RequireTilde == 1)
                {
                    key.RequireCtrl = (byte)(Ctrl == true ? 1 : 0);
                    key.RequireTilde = (byte)(Ctrl == true ? 0 : 1);
                }
            }
        }

        /// <summary>Clamps the music volume to its limits and applies it to the playing music.</summary>
        private void ApplyMusicVolume()
        {
            // SoundManager.MusicVol at or below -2900 snaps to -3000, and at or above -100 snaps
            // to 0. Values between are kept, so -50 becomes 0 and -1500 stays.
            if (SoundManager.MusicVol <= -2900) SoundManager.MusicVol = -3000;
            if (SoundManager.MusicVol >= -100) SoundManager.MusicVol = 0;
            // The volume is applied only when a Music object exists; otherwise only the clamp
            // runs.
            if (SoundManager.Music != null)
                SoundManager.Music.SetVolume(SoundManager.MusicVol);
        }
    }
}
