/*
 * Keeps every chat message with its type and shows the newest eight in a fixed stack of labels at
 * the bottom left of the screen. Each new message rewrites all eight labels from the history, so
 * the labels always mirror its tail.
 */
using System.Collections.Generic;
using System.Drawing;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public enum ChatType
    {
        Hint,
        System,
    }

    /// <summary>The chat box: the newest messages at the bottom left of the screen.</summary>
    public sealed class ChatDialog : MirControl
    {
        private const int LineHeight = 15, LineCount = 8;

        private readonly List<MirLabel> _lines = new List<MirLabel>();
        /// <summary>
        /// This list only grows: ReceiveChat adds to it and nothing in this class removes entries.
        /// </summary>
        private readonly List<(string Text, ChatType Type)> _history = new List<(string, ChatType)>();

        public ChatDialog()
        {
            Size = new Size(500, LineHeight * LineCount + 8);
            // The box is 15 × 8 + 8 = 128 pixels high and sits 4 pixels above the bottom edge, so
            // on a 768-high screen it starts at y = 636.
            Location = new Point(4, Settings.ScreenHeight - Size.Height - 4);
            BackColour = Color.FromArgb(140, 0, 0, 0);
            DrawControlTexture = true;
            Border = true;
            BorderColour = Color.FromArgb(255, 80, 70, 50);
            NotControl = true;
            for (int i = 0; i < LineCount; i++)
                _lines.Add(new MirLabel { Parent = this, Location = new Point(4, 4 + i * LineHeight), Size = new Size(Size.Width - 8, LineHeight), NotControl = true });
        }

        public IReadOnlyList<(string Text, ChatType Type)> History => _history;

        public void ReceiveChat(string text, ChatType type)
        {
            _history.Add((text, type));
            // The index of the oldest message shown. With 10 messages, first is 2 and labels 0 to
            // 7 show messages 2 to 9; with 3 messages, labels 3 to 7 are emptied.
            int first = System.Math.Max(0, _history.Count - LineCount);
            for (int i = 0; i < LineCount; i++)
            {
                bool used = first + i < _history.Count;
                _lines[i].Text = used ? _history[first + i].Text : string.Empty;
                // Only System messages get the reddish colour; empty rows and other types are
                // white.
                _lines[i].ForeColour = used && _history[first + i].Type == ChatType.System ? Color.FromArgb(255, 255, 120, 100) : Color.White;
            }
        }
    }
}
