/*
 * Edits two kinds of record as text fields: a map editor that draws respawn and mine zones over a
 * scaled grid of the map, and a conquest editor with tabbed pages of settings and placed objects.
 * Each editor's Load splits the incoming name/type/value triples into fields it edits and fields
 * it carries unchanged, and its Collect rebuilds the triples with the edited lists encoded back
 * into text. In the map editor the current page picks which row list, labels and column positions
 * the list, detail fields and surface use. The selection, detail controls and overlay marks are
 * rebuilt after each change so that the three views agree. The conquest editor rebuilds its page
 * controls on each tab switch and writes edits straight into its value dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Client.MirControls;

namespace Client.MirScenes.Dialogs
{
    public sealed partial class ServerWindowDialog : MirControl
    {
        private sealed partial class VisualMapEditor : MirControl
        {
            /// <summary>
            /// Column names of a respawn row, in the order the columns are stored. The array's
            /// length is the width of every respawn row, Fill compares widths against it to tell
            /// respawn rows from mine rows, and a last label of "Route" marks a column that starts
            /// blank.
            /// </summary>
            private static readonly string[] RespawnLabels = new string[]
            {
                "Monster", "X", "Y", "Count", "Spread", "Delay", "Random", "Dir", "Save (1/0)", "Ticks", "Route"
            };

            /// <summary>
            /// Column names of a mine row; its length of 4 is the width Fill pads mine rows to.
            /// </summary>
            private static readonly string[] MineLabels = new string[] { "X", "Y", "Size", "Mine Type" };

            /// <summary>
            /// HighlightTabs casts the page to an int and compares it with tab indexes, so these
            /// values must match the order of the tab controls.
            /// </summary>
            private enum Page
            {
                Respawn = 0,
                Mine = 1,
            }

            /// <summary>
            /// Like Page, each value doubles as the index of its button in the tool controls that
            /// HighlightTools colours.
            /// </summary>
            private enum Tool
            {
                Select = 0,
                Add = 1,
                Move = 2,
                Resize = 3,
            }

            public void Load(IEnumerable<(string Name, string Type, string Value)> fields)
            {
                // All three stores are emptied first, so a second Load replaces the previous
                // record instead of merging into it.
                _other.Clear();
                _respawn.Clear();
                _mine.Clear();

                if (fields != null)
                {
                    foreach (var f in fields)
                    {
                        // Only these two names are decoded into rows. Every other field goes
                        // through Keep, which lets Collect write it back later.
                        if (f.Name == "Respawns")
                            Fill(_respawn, f.Value, RespawnLabels.Length);
                        else if (f.Name == "MineZones")
                            Fill(_mine, f.Value, MineLabels.Length);
                        else
                            Keep(f.Name, f.Type, f.Value);
                    }
                }

                // Page, tool and selection are reset because any earlier selection index would
                // point into lists that have just been replaced.
                _loaded = true;
                _page = Page.Respawn;
                _tool = Tool.Select;
                _selected = -1;

                // Layout must run before painting, because the map's Width and Height fields set
                // the surface size that PaintSurface and TryMapPoint scale against.
                LayoutChrome();
                HighlightTabs();
                HighlightTools();
                UpdateStatus();
                RefreshList();
                ClearDetails();
                PaintSurface();
            }

            /// <summary>
            /// The record as name/type/value triples — every kept field, then the respawn and
            /// mine lists re-encoded in their saved formats.
            /// </summary>
            public List<(string Name, string Type, string Value)> Collect()
            {
                // The capacity counts the kept fields plus the two encoded lists. Both lists are
                // always appended, even when the record had neither, and an empty list is written
                // as an empty string.
                var fields = new List<(string Name, string Type, string Value)>(_other.Count + 2);

                foreach (var kept in _other)
                    fields.Add(kept);

                fields.Add(("Respawns", "string", Join(_respawn)));
                fields.Add(("MineZones", "string", Join(_mine)));

                return fields;
            }

            private void ShowPage(Page page)
            {
                _page = page;
                // The selection is cleared because the index referred to the other page's list.
                _selected = -1;
                HighlightTabs();
                UpdateStatus();
                RefreshList();
                ClearDetails();
                PaintSurface();
            }

            /// <summary>
            /// Appends a new row on the current page, selects it, and reveals the detail fields.
            /// A trailing route column starts blank; every other column starts at 0.
            /// </summary>
            private void AddRow()
            {
                // Unlike NewRowAt, this leaves the position and range at 0, so the zone appears at
                // the map's top-left corner until it is moved or edited.
                var rows = Rows();
                string[] labels = Labels();
                var row = new string[labels.Length];

                for (int i = 0; i < row.Length; i++)
                    row[i] = "0";

                // Only respawn rows end in "Route". A mine row ends in "Mine Type", so all four of
                // its columns start as "0".
                if (labels.Length > 0 && labels[labels.Length - 1] == "Route")
                    row[row.Length - 1] = string.Empty;

                rows.Add(row);
                _selected = rows.Count - 1;
                RefreshList();
                ShowDetail();
                PaintSurface();
            }

            private void RemoveRow()
            {
                var rows = Rows();

                // With no valid selection there is nothing to remove, and the views are left
                // untouched.
                if (_selected < 0 || _selected >= rows.Count)
                    return;

                rows.RemoveAt(_selected);
                _selected = -1;
                RefreshList();
                ClearDetails();
                PaintSurface();
            }

            #region Surface

            private void OnSurfaceClick()
            {
                int x, y;
                // A click off the surface, or on a zero-sized surface, does nothing for any tool.
                if (!TryMapPoint(out x, out y))
                    return;

                var rows = Rows();

                if (_tool == Tool.Select)
                {
                    // A click that misses every zone returns without changing anything, so the
                    // current selection survives.
                    int hit = HitRow(rows, x, y);

                    if (hit < 0)
                        return;

                    _selected = hit;
                    RefreshList();
                    ShowDetail();
                    PaintSurface();
                }
                else if (_tool == Tool.Add)
                {
                    rows.Add(NewRowAt(x, y));
                    _selected = rows.Count - 1;
                    // After adding, the tool switches to Move, so the next click repositions the
                    // new zone instead of adding another.
                    _tool = Tool.Move;
                    HighlightTools();
                    RefreshList();
                    ShowDetail();
                    PaintSurface();
                }
                else
                {
                    // Move and Resize act only on the selected row; without a selection the click
                    // is ignored.
                    if (_selected < 0 || _selected >= rows.Count)
                        return;

                    var row = rows[_selected];

                    if (_tool == Tool.Move)
                    {
                        // Num writes the coordinates as invariant-culture text. TryMapPoint never
                        // returns negative cells, so no clamping takes place here.
                        row[XIndex()] = Num(x);
                        row[YIndex()] = Num(y);
                    }
                    else if (_tool == Tool.Resize)
                    {
                        // The new range is the larger axis distance from the zone's centre, which
                        // keeps the zone square. For example, a centre of (50,50) and a click at
                        // (53,58) give dx 3 and dy 8, so the range becomes 8.
                        int dx = Math.Abs(x - Cell(row, XIndex()));
                        int dy = Math.Abs(y - Cell(row, YIndex()));
                        int stand = Math.Max(dx, dy);
                        // The range is held between 1 and 65535, so a click on the centre still
                        // leaves a one-cell zone.
                        if (stand < 1) stand = 1;
                        if (stand > 65535) stand = 65535;
                        row[RangeIndex()] = stand.ToString(CultureInfo.InvariantCulture);
                    }

                    RefreshList();
                    ShowDetail();
                    PaintSurface();
                }
            }

            /// <summary>
            /// Builds the same default row as AddRow, then sets the clicked cell and the NewRange
            /// size.
            /// </summary>
            private string[] NewRowAt(int x, int y)
            {
                string[] labels = Labels();
                var row = new string[labels.Length];

                for (int i = 0; i < row.Length; i++)
                    row[i] = "0";

                if (labels.Length > 0 && labels[labels.Length - 1] == "Route")
                    row[row.Length - 1] = string.Empty;

                row[XIndex()] = Num(x);
                row[YIndex()] = Num(y);
                row[RangeIndex()] = NewRange.ToString(CultureInfo.InvariantCulture);

                return row;
            }

            private int HitRow(List<string[]> rows, int mx, int my)
            {
                int x = XIndex(), y = YIndex(), r = RangeIndex();
                // best stays -1 when no zone contains the point, which OnSurfaceClick treats as a
                // miss.
                int best = -1, bestStand = int.MaxValue;

                for (int i = 0; i < rows.Count; i++)
                {
                    int stand = Cell(rows[i], r);
                    // Each zone is hit inside a square of half-side max(range, 2), so a zone with
                    // range 0 or 1 can still be clicked. For example, a zone at (10,10) with range
                    // 0 is hit by a click at (12,9).
                    int influence = Math.Max(stand, 2);

                    if (Math.Abs(mx - Cell(rows[i], x)) <= influence
                        && Math.Abs(my - Cell(rows[i], y)) <= influence)
                    {
                        // The smallest range wins, so a small zone inside a large one can be
                        // picked. Because i only grows, a tie goes to the later row, which is also
                        // the one painted later.
                        if (stand < bestStand || (stand == bestStand && i > best))
                        {
                            best = i;
                            bestStand = stand;
                        }
                    }
                }

                return best;
            }

            /// <summary>
            /// The surface's mouse position in map cells, or false when the pointer is off the
            /// surface.
            /// </summary>
            private bool TryMapPoint(out int x, out int y)
            {
                x = 0;
                y = 0;

                int w = _surface.Size.Width;
                int h = _surface.Size.Height;

                if (w < 1 || h < 1)
                    return false;

                // CMain.MPoint is taken relative to the surface's on-screen position to get a
                // pixel inside the surface.
                int px = CMain.MPoint.X - _surface.DisplayLocation.X;
                int py = CMain.MPoint.Y - _surface.DisplayLocation.Y;

                if (px < 0 || py < 0 || px >= w || py >= h)
                    return false;

                int mapWidth = MapSpan("Width");
                int mapHeight = MapSpan("Height");

                // The last pixel maps exactly to the last cell. Other pixels scale proportionally,
                // through a long to avoid overflow. For example, with a width of 200 pixels and a
                // map width of 400, pixel 100 gives cell 200.
                x = px >= w - 1 ? mapWidth - 1 : (int)((long)px * mapWidth / w);
                y = py >= h - 1 ? mapHeight - 1 : (int)((long)py * mapHeight / h);

                if (x < 0) x = 0;
                if (y < 0) y = 0;

                return true;
            }

            #endregion

            #region Detail

            /// <summary>
            /// Lays out one label and MirTextBox per column, each box writing its edit straight
            /// back into the row list. The boxes are rebuilt per selection, and every one is bound
            /// to the epoch it was built under, so a handler left over from an earlier selection
            /// writes nothing.
            /// </summary>
            private void ShowDetail()
            {
                // Old controls are disposed and the epoch is bumped even when no row ends up
                // shown.
                ClearDetails();

                var rows = Rows();

                if (_selected < 0 || _selected >= rows.Count)
                    return;

                string[] labels = Labels();
                string[] row = rows[_selected];
                int rowHeight = 22;

                // When the detail column starts left of 4 pixels, the row stays selected but no
                // fields are built.
                if (_detailX < 4)
                    return;

                // The epoch is copied into a local so that each handler compares the value from
                // build time against the current one. Changing page or selection calls
                // ClearDetails, which bumps the epoch, so edits from old boxes are dropped.
                int epoch = _detailEpoch;

                for (int i = 0; i < labels.Length; i++)
                {
                    var y = 44 + i * rowHeight;

                    AddDetail(new MirLabel
                    {
                        Parent = this,
                        Location = new Point(_detailX, y),
                        Size = new Size(78, 18),
                        ForeColour = Color.White,
                        Text = labels[i]
                    });

                    // The loop variable is copied so that each handler writes its own column.
                    int index = i;
                    var box = new MirTextBox
                    {
                        Parent = this,
                        Location = new Point(_detailX + 80, y),
                        Size = new Size(Math.Max(40, _detailW - 84), 18),
                        MaxLength = 2000,
                        ForeColour = Color.White,
                        CanLoseFocus = true,
                        Text = index < row.Length ? row[index] : string.Empty
                    };

                    // The handler is attached after Text is set, so filling the box does not write
                    // back into the row.
                    box.TextBox.TextChanged += (o, e) =>
                    {
                        if (epoch != _detailEpoch) return;
                        // rows is the list captured when the boxes were built. The bounds checks
                        // stop a write after a row has been removed or when the row is shorter
                        // than the labels.
                        if (_selected < 0 || _selected >= rows.Count) return;
                        if (index >= rows[_selected].Length) return;

                        rows[_selected][index] = box.Text ?? string.Empty;
                        RefreshList();
                        PaintSurface();
                    };

                    AddDetail(box);
                }
            }

            #endregion

            #region List

            /// <summary>
            /// The row list, one compact line per row — the chosen row is marked with "> ".
            /// </summary>
            private void RefreshList()
            {
                var rows = Rows();

                // An empty page shows "(none)" instead of a blank list.
                if (rows.Count == 0)
                {
                    _list.Text = "(none)";
                    return;
                }

                var lines = new List<string>(rows.Count);

                for (int i = 0; i < rows.Count; i++)
                {
                    string mark = (i == _selected ? "> " : "  ");
                    lines.Add(mark + Summary(rows[i]));
                }

                _list.Text = string.Join("\r\n", lines);
            }

            private string Summary(string[] row)
            {
                // A respawn summary shows the monster, the position and the Spread column as the
                // range, for example "Hen  10,20  range 3".
                if (_page == Page.Respawn)
                    return CellText(row, 0) + "  " + CellText(row, 1) + "," + CellText(row, 2)
                        + "  range " + CellText(row, 4);

                // A mine summary shows the mine type first. For example, the row
                // {"12","30","5","2"} gives "2  12,30  range 5".
                return CellText(row, 3) + "  " + CellText(row, 0) + "," + CellText(row, 1)
                    + "  range " + CellText(row, 2);
            }

            #endregion

            #region Marks

            /// <summary>
            /// Repaints only the overlay — the grid lines, then every zone (the chosen one last and
            /// brightest). The grid step is chosen so the lines stay apart (see <see cref="GridStep"/>).
            /// </summary>
            private void PaintSurface()
            {
                // Every earlier overlay control is disposed first, so repeated paints do not stack
                // copies.
                ClearMarks();

                int w = _surface.Size.Width;
                int h = _surface.Size.Height;

                if (w < 2 || h < 2)
                    return;

                int mapWidth = MapSpan("Width");
                int mapHeight = MapSpan("Height");
                int stepX = GridStep(mapWidth);
                int stepY = GridStep(mapHeight);
                var gridColor = Color.FromArgb(255, 48, 46, 40);

                // Grid lines start at cell 0 and step by GridStep. The label for each line is its
                // map coordinate.
                for (int x = 0; x < mapWidth; x += stepX)
                {
                    var at = MapToPixel(x, mapWidth, w);

                    // Lines that land on the first or last pixel are skipped so they do not sit on
                    // the surface edge.
                    if (at <= 0 || at >= w - 1)
                        continue;

                    Mark(new MirControl
                    {
                        Parent = _surface,
                        Location = new Point(at, 0),
                        Size = new Size(1, h),
                        BackColour = gridColor,
                        DrawControlTexture = true,
                        NotControl = true
                    });

                    // A coordinate label is drawn only when its 48-pixel box fits inside the
                    // surface.
                    if (at + 48 < w)
                    {
                        Mark(new MirLabel
                        {
                            Parent = _surface,
                            Location = new Point(at + 2, 2),
                            Size = new Size(48, 14),
                            ForeColour = Color.FromArgb(255, 170, 170, 160),
                            OutLine = false,
                            NotControl = true,
                            Text = x.ToString(CultureInfo.InvariantCulture)
                        });
                    }
                }

                for (int y = 0; y < mapHeight; y += stepY)
                {
                    var at = MapToPixel(y, mapHeight, h);

                    if (at <= 0 || at >= h - 1)
                        continue;

                    Mark(new MirControl
                    {
                        Parent = _surface,
                        Location = new Point(0, at),
                        Size = new Size(w, 1),
                        BackColour = gridColor,
                        DrawControlTexture = true,
                        NotControl = true
                    });

                    if (at + 16 < h)
                    {
                        Mark(new MirLabel
                        {
                            Parent = _surface,
                            Location = new Point(2, at + 1),
                            Size = new Size(48, 14),
                            ForeColour = Color.FromArgb(255, 170, 170, 160),
                            OutLine = false,
                            NotControl = true,
                            Text = y.ToString(CultureInfo.InvariantCulture)
                        });
                    }
                }

                var rows = Rows();

                // The first pass draws the unselected zones and the second draws only the selected
                // one, so the selected zone is painted last and appears on top.
                for (int pass = 0; pass < 2; pass++)
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        bool chosen = (i == _selected);

                        if (chosen != (pass == 1))
                            continue;

                        int cx = Cell(rows[i], XIndex());
                        int cy = Cell(rows[i], YIndex());
                        int stand = Cell(rows[i], RangeIndex());
                        // The zone spans its centre plus or minus its range in cells, mapped to
                        // pixels. For example, on a 400-cell map shown 200 pixels wide, centre 100
                        // with range 10 spans pixels 45 to 55.
                        int left = MapToPixel(cx - stand, mapWidth, w);
                        int top = MapToPixel(cy - stand, mapHeight, h);
                        int right = MapToPixel(cx + stand, mapWidth, w);
                        int bottom = MapToPixel(cy + stand, mapHeight, h);

                        // A negative range read from the text would put the edges in reverse
                        // order, so they are swapped.
                        if (right < left)
                        {
                            int swap = left;
                            left = right;
                            right = swap;
                        }

                        if (bottom < top)
                        {
                            int swap = top;
                            top = bottom;
                            bottom = swap;
                        }

                        // Zones narrower than 4 pixels are widened to 4 pixels around the centre
                        // so that they stay visible and clickable.
                        if (right - left < 4)
                        {
                            int centre = MapToPixel(cx, mapWidth, w);
                            left = centre - 2;
                            right = centre + 2;
                        }

                        if (bottom - top < 4)
                        {
                            int centre = MapToPixel(cy, mapHeight, h);
                            top = centre - 2;
                            bottom = centre + 2;
                        }

                        // The box is then clamped to the surface, with a size of at least one
                        // pixel.
                        if (left < 0) left = 0;
                        if (top < 0) top = 0;
                        if (right > w) right = w;
                        if (bottom > h) bottom = h;

                        int width = Math.Max(1, right - left);
                        int height = Math.Max(1, bottom - top);
                        Color fill, line;

                        if (chosen)
                        {
                            fill = Color.FromArgb(255, 72, 56, 20);
                            line = Color.Gold;
                        }
                        else if (_page == Page.Respawn)
                        {
                            fill = Color.FromArgb(255, 24, 64, 28);
                            line = Color.Lime;
                        }
                        else
                        {
                            fill = Color.FromArgb(255, 20, 48, 72);
                            line = Color.DeepSkyBlue;
                        }

                        Mark(new MirControl
                        {
                            Parent = _surface,
                            Location = new Point(left, top),
                            Size = new Size(width, height),
                            BackColour = fill,
                            DrawControlTexture = true,
                            Border = true,
                            BorderColour = line,
                            NotControl = true
                        });
                    }
                }
            }

            /// <summary>
            /// A map coordinate's pixel along an axis; coordinates at or past either end clamp to
            /// the first or last pixel.
            /// </summary>
            private static int MapToPixel(int map, int mapSpan, int pixels)
            {
                // With no map span or no pixels, everything maps to pixel 0.
                if (mapSpan < 1 || pixels < 1)
                    return 0;

                if (map <= 0)
                    return 0;

                if (map >= mapSpan)
                    return pixels - 1;

                // Interior coordinates scale through a long. For example, map 250 on a 400-cell
                // span across 200 pixels gives 125.
                return (int)((long)map * pixels / mapSpan);
            }

            /// <summary>
            /// The grid step along an axis: 10 for a small span, otherwise the new-zone range
            /// doubled until there are 12 or fewer lines.
            /// </summary>
            private static int GridStep(int span)
            {
                // Spans no bigger than NewRange always get a step of 10.
                if (span <= NewRange)
                    return 10;

                int step = NewRange;

                // The step starts at NewRange and doubles until at most 12 steps cover the span or
                // the step reaches the span.
                while (step < span && span / step > 12)
                    step *= 2;

                return step;
            }

            #endregion

            #region Chrome

            /// <summary>
            /// Positions the editor to fill its area: the list takes the left column with the add
            /// and remove buttons below it, and the surface is centred in the space between the
            /// list and the detail column. Runs on every load, because the map span sizes the
            /// surface.
            /// </summary>
            private void LayoutChrome()
            {
                int width = Math.Max(0, Size.Width);
                int height = Math.Max(0, Size.Height);

                int listWidth = 168;
                int detailWidth = 214;

                // A width that cannot hold the default list and detail columns plus 80 pixels
                // shrinks both. For example, a width of 400 gives a list of max(96, 80) = 96 and
                // details of max(120, 133) = 133.
                if (width > 0 && width < listWidth + detailWidth + 80)
                {
                    listWidth = Math.Max(96, width / 5);
                    detailWidth = Math.Max(120, width / 3);
                }

                int top = 44;
                int buttonRow = Math.Max(top, height - 22);

                _list.Location = new Point(4, top);
                _list.Size = new Size(Math.Max(40, listWidth), Math.Max(20, buttonRow - top - 4));

                _addButton.Location = new Point(4, buttonRow);
                _removeButton.Location = new Point(68, buttonRow);
                _status.Size = new Size(Math.Max(40, width - 8), 18);

                int surfaceLeft = 8 + listWidth;
                // fit is the space left between the list and detail columns; with width 400 that
                // is 400 − 104 − 133 − 8 = 155.
                int fit = Math.Max(1, width - surfaceLeft - detailWidth - 8);
                int fitHeight = Math.Max(1, height - top - 4);

                int mapWidth = MapSpan("Width");
                int mapHeight = MapSpan("Height");
                // The surface is never larger than the map in cells, so a small map gets at most
                // one pixel per cell and is centred in the space left.
                int fitX = Math.Max(1, Math.Min(fit, mapWidth));
                int fitY = Math.Max(1, Math.Min(fitHeight, mapHeight));

                _surface.Location = new Point(
                    surfaceLeft + Math.Max(0, (fit - fitX) / 2),
                    top + Math.Max(0, (fitHeight - fitY) / 2));
                _surface.Size = new Size(fitX, fitY);

                // The detail column starts after the whole fit area rather than after the surface,
                // so its position does not depend on the map size.
                _detailX = surfaceLeft + fit + 4;
                _detailW = Math.Max(40, width - _detailX - 4);
            }

            private void UpdateStatus()
            {
                // Title, Width and Height are read from the kept fields, so the status reflects
                // whatever Load kept.
                _status.Text = "Map Name: " + Field("Title")
                    + "   Width: " + MapSpan("Width").ToString()
                    + "   Height: " + MapSpan("Height").ToString();
            }

            private void HighlightTabs()
            {
                // The tab whose index equals the current page value gets the highlight colour.
                for (int i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = (i == (int)_page
                        ? Color.FromArgb(255, 90, 70, 30)
                        : Color.FromArgb(255, 55, 50, 40));
            }

            private void HighlightTools()
            {
                for (int i = 0; i < _tools.Length; i++)
                    _tools[i].BackColour = (i == (int)_tool
                        ? Color.FromArgb(255, 90, 70, 30)
                        : Color.FromArgb(255, 55, 50, 40));
            }

            #endregion

            #region Support

            private List<string[]> Rows()
            {
                // Every page other than Respawn uses the mine list.
                if (_page == Page.Respawn)
                    return _respawn;

                return _mine;
            }

            private string[] Labels()
            {
                if (_page == Page.Respawn)
                    return RespawnLabels;

                return MineLabels;
            }

            /// <summary>
            /// These three methods give the X, Y and range column positions for the current page:
            /// 1, 2 and 4 (Spread) for respawn rows, and 0, 1 and 2 (Size) for mine rows.
            /// </summary>
            private int XIndex()
            {
                return (_page == Page.Respawn ? 1 : 0);
            }

            private int YIndex()
            {
                return (_page == Page.Respawn ? 2 : 1);
            }

            private int RangeIndex()
            {
                return (_page == Page.Respawn ? 4 : 2);
            }

            /// <summary>
            /// Keeps a whole-record value through the round trip, so a load, edit, collect
            /// writes back exactly what the record held and nothing it already had is lost.
            /// </summary>
            private void Keep(string name, string type, string value)
            {
                // Nulls are stored as empty strings, so later reads never see null.
                var field = (name ?? string.Empty, type ?? string.Empty, value ?? string.Empty);

                // A repeated name replaces the earlier entry in its original position, so each
                // name appears once and Collect writes it once.
                for (int i = 0; i < _other.Count; i++)
                {
                    if (_other[i].Item1 == field.Item1)
                    {
                        _other[i] = field;
                        return;
                    }
                }

                _other.Add(field);
            }

            private string Field(string name)
            {
                // The first matching kept field wins. A missing name reads as an empty string,
                // which MapSpan then cannot parse.
                for (int i = 0; i < _other.Count; i++)
                {
                    if (_other[i].Item1 == name)
                        return _other[i].Item3 ?? string.Empty;
                }

                return string.Empty;
            }

            /// <summary>
            /// A map dimension read from the record, or the stand-in span when the value is
            /// missing, unreadable or not positive.
            /// </summary>
            private int MapSpan(string name)
            {
                int span;

                // The text is trimmed and parsed with invariant culture. Zero, negative or
                // unparsable text all give StandIn.
                if (int.TryParse(Field(name).Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out span) && span > 0)
                {
                    return span;
                }

                return StandIn;
            }

            private void AddDetail(MirControl control)
            {
                _details.Add(control);
            }

            /// <summary>
            /// Disposes the current detail controls. The epoch bump comes first, so the handlers
            /// of the disposed boxes no longer write into the rows.
            /// </summary>
            private void ClearDetails()
            {
                _detailEpoch++;

                // The detail controls are disposed from last to first, then the list is emptied.
                for (int i = _details.Count - 1; i >= 0; i--)
                    _details[i].Dispose();

                _details.Clear();
            }

            private void Mark(MirControl control)
            {
                _marks.Add(control);
            }

            private void ClearMarks()
            {
                // The overlay controls are disposed from last to first, then the list is emptied
                // for the next paint.
                for (int i = _marks.Count - 1; i >= 0; i--)
                    _marks[i].Dispose();

                _marks.Clear();
            }

            /// <summary>
            /// A flat text button that runs the given action when clicked.
            /// </summary>
            private MirLabel Button(string text, int x, int y, Action click)
            {
                var button = new MirLabel
                {
                    Parent = this,
                    Location = new Point(x, y),
                    Size = new Size(60, 18),
                    ForeColour = Color.Gold,
                    BackColour = Color.FromArgb(255, 55, 50, 40),
                    Border = true,
                    BorderColour = Color.FromArgb(255, 120, 100, 60),
                    Text = text,
                    DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                };

                // The action is wrapped so that callers supply a plain Action and not an event
                // handler.
                button.Click += (o, e) => click();
                return button;
            }

            private static string CellText(string[] row, int index)
            {
                // Null rows, out-of-range indexes and null cells all read as an empty string.
                if (row == null || index < 0 || index >= row.Length || row[index] == null)
                    return string.Empty;

                return row[index];
            }

            private static int Cell(string[] row, int index)
            {
                int value;

                // Any cell that cannot be parsed, including an empty one, counts as 0 for
                // positions, ranges and hit tests.
                if (!int.TryParse(CellText(row, index).Trim(), NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out value))
                {
                    return 0;
                }

                return value;
            }

            private static string Num(int value)
            {
                // Negative coordinates are written as "0".
                if (value < 0)
                    value = 0;

                return value.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Splits a saved field into rows and pads each to the type's fixed width (respawn
            /// rows store a trailing route label that may be empty, so a row saved without it
            /// still gets that final column).
            /// </summary>
            private static void Fill(List<string[]> rows, string value, int width)
            {
                // A blank field adds no rows. Load has already cleared the list.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                // Entries are separated by ';' and empty entries are dropped, so "a;;b" gives two
                // rows.
                var entries = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var entry in entries)
                {
                    var parts = entry.Split(',');
                    var row = new string[width];

                    // Missing columns are filled with "0", except the last respawn column (the
                    // route), which becomes empty. A respawn entry with 10 parts therefore gets an
                    // empty route.
                    for (int i = 0; i < width; i++)
                        row[i] = (i < parts.Length ? parts[i] : (i == width - 1 && width == RespawnLabels.Length ? string.Empty : "0"));

                    // Parts beyond the eleventh are joined back into the route with commas. For
                    // example, parts ten and eleven of "...,r1,r2" give the route "r1,r2". Extra
                    // parts on a mine row are not kept.
                    if (width == RespawnLabels.Length && parts.Length > 10)
                        row[10] = string.Join(",", parts, 10, parts.Length - 10);

                    rows.Add(row);
                }
            }

            private static string Join(List<string[]> rows)
            {
                var entries = new List<string>();

                // This reverses Fill: columns are joined with ',' and rows with ';'. An empty list
                // gives an empty string.
                for (int i = 0; i < rows.Count; i++)
                    entries.Add(string.Join(",", rows[i]));

                return string.Join(";", entries);
            }
            #endregion
        }

        /// <summary>
        /// The conquest record editor: tabbed pages for the conquest's settings and its placed
        /// control points, guards, gates, walls, siege engines and flags.
        /// </summary>
        private sealed partial class ConquestRecordEditor : MirControl
        {
            private Page _page;
            /// <summary>
            /// _values and _types are keyed by field name with ordinal comparison, and they hold
            /// every field that is not one of the six placed lists.
            /// </summary>
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly List<string[]> _control = new List<string[]>();
            private readonly List<string[]> _archers = new List<string[]>();
            private readonly List<string[]> _gates = new List<string[]>();
            private readonly List<string[]> _walls = new List<string[]>();
            private readonly List<string[]> _siege = new List<string[]>();
            private readonly List<string[]> _flags = new List<string[]>();
            private readonly List<MirControl> _pageControls = new List<MirControl>();
            /// <summary>
            /// There is one tab per page, and a tab's index is cast directly to Page when it is
            /// clicked.
            /// </summary>
            private readonly MirLabel[] _tabs = new MirLabel[11];
            private int _selected = -1;

            public ConquestRecordEditor()
            {
                string[] names = new string[]
                {
                    "Info", "Maps", "Times", "Palace", "King", "Control", "Archers", "Gates", "Walls", "Siege", "Flags"
                };

                for (int i = 0; i < names.Length; i++)
                {
                    int page = i;
                    int column = i < 6 ? i : i - 6;
                    int line = i >= 6 ? 1 : 0;

                    _tabs[i] = new MirLabel
                    {
                        Parent = this,
                        Location = new Point(4 + column * 72, line * 20),
                        Size = new Size(68, 18),
                        ForeColour = Color.Gold,
                        BackColour = Color.FromArgb(255, 55, 50, 40),
                        Border = true,
                        BorderColour = Color.FromArgb(255, 120, 100, 60),
                        Text = names[i],
                        DrawFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                    };

                    // page is a per-iteration copy, so each tab opens its own page.
                    _tabs[i].Click += (o, e) => Show((Page)page);
                }
            }

            public void Load(IEnumerable<(string Name, string Type, string Value)> fields)
            {
                _values.Clear();
                _types.Clear();
                _control.Clear();
                _archers.Clear();
                _gates.Clear();
                _walls.Clear();
                _siege.Clear();
                _flags.Clear();

                // The six placed lists are decoded by FillPipe: guards, gates, walls and sieges
                // with width 6, and flags and control points with width 5.
                foreach (var f in fields)
                {
                    switch (f.Name)
                    {
                        case "ConquestGuards":
                            FillPipe(_archers, f.Value, 6);
                            break;
                        case "ConquestGates":
                            FillPipe(_gates, f.Value, 6);
                            break;
                        case "ConquestWalls":
                            FillPipe(_walls, f.Value, 6);
                            break;
                        case "ConquestSieges":
                            FillPipe(_siege, f.Value, 6);
                            break;
                        case "ConquestFlags":
                            FillPipe(_flags, f.Value, 5);
                            break;
                        case "ControlPoints":
                            FillPipe(_control, f.Value, 5);
                            break;
                        default:
                            // Every other field is kept by name with its type, and a later
                            // duplicate overwrites an earlier one.
                            _values[f.Name] = f.Value ?? string.Empty;
                            _types[f.Name] = f.Type ?? string.Empty;
                            break;
                    }
                }

                // Load always opens the Info page with no selection.
                _selected = -1;
                Show(Page.Info);
            }

            /// <summary>
            /// The record as name/type/value triples — every plain value, then the placed lists
            /// re-encoded in their saved formats.
            /// </summary>
            public List<(string Name, string Type, string Value)> Collect()
            {
                var fields = new List<(string Name, string Type, string Value)>();

                // Plain values are written in dictionary order, each with its loaded type ("string"
                // for one the record did not have), followed by the six lists.
                foreach (var pair in _values)
                    fields.Add((pair.Key, _types.TryGetValue(pair.Key, out string type) ? type : "string", pair.Value ?? string.Empty));

                // The six lists are always written, even when the record had none of them.
                fields.Add(("ConquestGuards", "string", JoinPipe(_archers)));
                fields.Add(("ConquestGates", "string", JoinPipe(_gates)));
                fields.Add(("ConquestWalls", "string", JoinPipe(_walls)));
                fields.Add(("ConquestSieges", "string", JoinPipe(_siege)));
                fields.Add(("ConquestFlags", "string", JoinPipe(_flags)));
                fields.Add(("ControlPoints", "string", JoinPipe(_control)));

                return fields;
            }

            private void Show(Page page)
            {
                _page = page;
                _selected = -1;

                // Every control built for the previous page is disposed before the new page's
                // controls are created.
                for (int i = 0; i < _pageControls.Count; i++)
                    _pageControls[i].Dispose();

                _pageControls.Clear();

                for (int i = 0; i < _tabs.Length; i++)
                    _tabs[i].BackColour = (i == (int)page
                        ? Color.FromArgb(255, 90, 70, 30)
                        : Color.FromArgb(255, 55, 50, 40));

                switch (page)
                {
                    case Page.Info:
                        TextRow("Name", "Name", 0);
                        // The Index value is shown as a label only, so it cannot be edited on this
                        // page.
                        LabelRow("Index", Get("Index"), 1);
                        TextRow("Start Type", "Type", 2);
                        TextRow("War Mode", "Game", 3);
                        break;
                    case Page.Maps:
                        TextRow("Conquest Map", "MapIndex", 0);
                        TextRow("Location", "Location", 1);
                        TextRow("Size", "Size", 2);
                        // Check lays items out on 180-pixel columns and 20-pixel rows, while
                        // TextRow uses 22-pixel rows from the same top, so row numbers from the
                        // two do not line up.
                        Check("Full Map", "FullMap", 0, 3);
                        TextRow("Extra Maps", "ExtraMaps", 4);
                        break;
                    case Page.Times:
                        Check("Monday", "Monday", 0, 0);
                        Check("Tuesday", "Tuesday", 1, 0);
                        Check("Wednesday", "Wednesday", 0, 1);
                        Check("Thursday", "Thursday", 1, 1);
                        Check("Friday", "Friday", 0, 2);
                        Check("Saturday", "Saturday", 1, 2);
                        Check("Sunday", "Sunday", 0, 3);
                        // The seven day checks fill Check rows 0 to 3 (down to y 106). TextRow
                        // rows 5 and 6 place the hour and length fields below them.
                        TextRow("Start Hour", "StartHour", 5);
                        TextRow("Length (min)", "WarLength", 6);
                        break;
                    case Page.Palace:
                        TextRow("Palace Map", "PalaceIndex", 0);
                        break;
                    case Page.King:
                        TextRow("X, Y", "KingLocation", 0);
                        TextRow("Size", "KingSize", 1);
                        break;
                    case Page.Control:
                        Placed(_control, "ControlPointIndex", "Control Point", false);
                        break;
                    case Page.Archers:
                        Placed(_archers, "GuardIndex", "Guard", true);
                        break;
                    case Page.Gates:
                        Placed(_gates, "GateIndex", "Gate", true);
                        break;
                    case Page.Walls:
                        Placed(_walls, "WallIndex", "Wall", true);
                        break;
                    case Page.Siege:
                        Placed(_siege, "SiegeIndex", "Siege", true);
                        break;
                    case Page.Flags:
                        Placed(_flags, "FlagIndex", "Flag", false);
                        break;
                }
            }

            /// <summary>
            /// A list page of placed objects. Mob rows carry a monster and a recruit cost; the
            /// others a name and a file name. A new row takes the next number of its counter.
            /// </summary>
            private void Placed(List<string[]> rows, string counter, string defaultName, bool mob)
            {
                string[] labels = mob
                    ? new string[] { "Index", "X", "Y", "Mob", "Recruit Cost", "Name" }
                    : new string[] { "Index", "X", "Y", "Name", "Filename" };

                ListPage<string[]>(rows, row =>
                {
                    // A row of three or fewer columns is summarised by its index alone. Longer
                    // rows add the name column: 5 for mob rows and 3 for the others.
                    if (row.Length <= 3)
                        return row[0];

                    return row[0] + "  " + (mob ? row[5] : row[3]);
                }, labels, () =>
                {
                    // Next advances the page's counter in _values, so the counter is also written
                    // back by Collect.
                    int index = Next(counter);

                    if (mob)
                    {
                        // A new mob row starts at (0,0) with a Mob value of "1", a recruit cost of
                        // 1000 and the page's default name.
                        rows.Add(new string[] { index.ToString(CultureInfo.InvariantCulture), "0", "0", "1", "1000", defaultName });
                        return;
                    }

                    rows.Add(new string[] { index.ToString(CultureInfo.InvariantCulture), "0", "0", defaultName, string.Empty });
                });
            }

            private int Next(string key)
            {
                int value;
                // A missing or unparsable counter leaves value at 0, so the first new row gets 1.
                // A stored "4" gives 5.
                int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                value++;
                // A counter not in the loaded record is added here, and Collect writes it with the
                // type "string".
                _values[key] = value.ToString(CultureInfo.InvariantCulture);
                return value;
            }

            private void TextRow(string label, string key, int row)
            {
                int y = 46 + row * 22;

                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, y),
                    Size = new Size(110, 18),
                    ForeColour = Color.White,
                    Text = label
                });

                var box = new MirTextBox
                {
                    Parent = this,
                    Location = new Point(118, y),
                    Size = new Size(Math.Max(80, Size.Width - 130), 18),
                    MaxLength = 80,
                    ForeColour = Color.White,
                    CanLoseFocus = true,
                    Text = Get(key)
                };

                // Each keystroke writes straight into _values. A key not loaded from the record is
                // added and later collected with the type "string".
                box.TextBox.TextChanged += (o, e) => _values[key] = box.Text ?? string.Empty;

                Add(box);
            }

            private void LabelRow(string label, string value, int row)
            {
                Add(new MirLabel
                {
                    Parent = this,
                    Location = new Point(4, 46 + row * 22),
                    Size = new Size(Size.Width - 12, 18),
                    ForeColour = Color.White,
                    Text = label + "  " + value
                });
            }

            private void Check(string caption, string key, int col, int row)
            {
                // The initial tick mark comes from On, which reads the key's current value.
                bool on = On(key);

                var label = new MirLabel
                {
                    Parent = this,
                    Location = new Point(4 + col * 180, 46 + row * 20),
                    Size = new Size(170, 18),
                    ForeColour = Color.White,
                    Text = (on ? "[x] " : "[ ] ") + caption
                };

                label.Click += (o, e) =>
                {
                    // Each click reads the current value again and flips it, storing "true" or
                    // "false" and updating the caption to match.
                    bool now = !On(key);
                    _values[key] = now ? "true" : "false";
                    label.Text = (now ? "[x] " : "[ ] ") + caption;
                };

                Add(label);
            }
        }
    }
}
