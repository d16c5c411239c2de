/*
 * Tests that skins cut a tile sheet into tiles by mask, that a puzzle view draws and hit-tests
 * cells, and that a score overlay reports scores. draw_sheet writes a temporary PNG in which every
 * tile has a colour derived from its column and row by tile_color. The skin tests load that sheet
 * and use sample to compare each cut tile with the colour of the sheet cell it should come from.
 * Each test deletes the files it creates. The view and overlay tests build puzzles from text rows
 * with the puzzle helper.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SokoSave.Core;
using SokoSave.Visual;
using Xunit;
using ZenroNex.Core;

namespace SokoSave.Tests.PuzzleVisual
{
    public class PuzzleVisualTests
    {
        /// <summary>
        /// Red grows by 25 per column and green by 40 per row, so every sheet cell has a distinct
        /// colour; for example, cell [2, 1] gives (255, 70, 60, 90). FromArgb throws above 255, so
        /// sheets stay within 10 columns and 6 rows.
        /// </summary>
        static Color tile_color(int col, int row) { return Color.FromArgb(255, 20 + col * 25, 20 + row * 40, 90); }

        // A sheet of cols x rows tiles of t pixels, each tile filled with its own colour; the
        // wallmeta tile [3, 1] gets a 3x5 corner of another colour, and the wallsolo tile [2, 1]
        // is left transparent if asked.
        static string draw_sheet(int cols, int rows, int t, bool clear_solo = false)
        {
            // A fresh GUID in the name keeps each test's sheet separate; the caller deletes the
            // file.
            string path = Path.Combine(Path.GetTempPath(), "sheet" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap b = new Bitmap(cols * t, rows * t))
            using (Graphics g = Graphics.FromImage(b))
            {
                for (int r = 0; r < rows; ++r)
                    for (int c = 0; c < cols; ++c)
                        using (Brush br = new SolidBrush(tile_color(c, r)))
                            g.FillRectangle(br, c * t, r * t, t, t);
                // The 3x5 size of this corner is what the first test expects back as wall_slice.
                g.FillRectangle(Brushes.White, 3 * t, t, 3, 5);
                if (clear_solo)
                {
                    // Graphics.Clear honours the clip, so only this one tile gets alpha 0 and the
                    // rest of the sheet keeps its colours.
                    g.SetClip(new Rectangle(2 * t, t, t, t));
                    g.Clear(Color.Transparent);
                }
                b.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// The sample point is the horizontal centre, two pixels above the bottom edge. For 8-pixel
        /// tiles that is (4, 6), which lies outside the 3x5 white corner drawn at the top left of
        /// the wallmeta tile.
        /// </summary>
        static Color sample(Image i) { return ((Bitmap) i).GetPixel(i.Width / 2, i.Height - 2); }

        [Fact]
        public void skin_common_cuts_the_tiles_of_a_sheet_by_its_definition()
        {
            // A sheet of 4 columns by 3 rows with 8-pixel tiles is 32x24 pixels. The assertions
            // below fix which sheet cell each mask is cut from.
            string path = draw_sheet(4, 3, 8);   // ratio "4/3": tiles and walls
            using (SkinCommon s = new SkinCommon(new FilePath(path)))
            {
                // The tile size comes from the sheet width divided by the column count: 32 / 4 =
                // 8.
                Assert.Equal(8, s.tile_size);
                Assert.Equal(0, s.pusher_frame_count);
                Assert.Equal(new Size(3, 5), s.wall_slice);
                Assert.Equal(tile_color(0, 0), sample(s.unscaled_tiles[CellMask.EMPTY]));
                Assert.Equal(tile_color(1, 0), sample(s.unscaled_tiles[CellMask.GOAL]));
                Assert.Equal(tile_color(3, 0), sample(s.unscaled_tiles[CellMask.PUSHER_ON_GOAL]));
                Assert.Equal(tile_color(1, 1), sample(s.unscaled_tiles[CellMask.BOX_ON_GOAL]));
                Assert.Equal(tile_color(2, 1), sample(s.unscaled_tiles[CellMask.WALL]));
                Assert.Equal(tile_color(0, 2), sample(s.unscaled_tiles[CellMask.WALL | CellMask.UP | CellMask.RIGHT]));
                Assert.Equal(tile_color(1, 2), sample(s.unscaled_tiles[CellMask.WALL | CellMask.LEFT]));
                Assert.Equal(tile_color(2, 2), sample(s.unscaled_tiles[CellMask.WALL | CellMask.DOWN]));
                Assert.Equal(tile_color(3, 2), sample(s.unscaled_tiles[CellMask.WALL | CellMask.LEFT | CellMask.WEST | CellMask.UP]));
            }
            File.Delete(path);
            // At 8 pixels a tile, this sheet is 64x40. Its box frame count of 8 is expected to
            // equal the column count.
            path = draw_sheet(8, 5, 8);          // no ratio key: rows guessed, animation rows
            using (SkinCommon s = new SkinCommon(new FilePath(path)))
            {
                Assert.Equal(8, s.box_frame_count);
                // Animation frames are numbered in multiples of ANIMATION_BASE. Frame 2 of the
                // selected pusher is expected in column 2 of row 3, and frame 5 of the selected
                // box in column 5 of row 4.
                CellMask frame2 = (CellMask) (2 * (int) CellMask.ANIMATION_BASE);
                Assert.Equal(tile_color(2, 3), sample(s.unscaled_tiles[CellMask.PUSHER_OFF_GOAL | CellMask.SELECTED | frame2]));
                Assert.Equal(tile_color(5, 4), sample(s.unscaled_tiles[CellMask.BOX_OFF_GOAL | CellMask.SELECTED | (CellMask) (5 * (int) CellMask.ANIMATION_BASE)]));
            }
            File.Delete(path);
        }

        [Fact]
        public void skin_common_draws_a_wall_without_the_wall_drawn_before()
        {
            // Here the wallsolo tile is left transparent, so a drawn solo wall can be told apart
            // by its alpha.
            string path = draw_sheet(4, 3, 8, true);
            using (SkinCommon s = new SkinCommon(new FilePath(path)))
            using (SkinTilesBase<SkinCommon> tiles = (SkinTilesBase<SkinCommon>) s.get_tiles(8))
            using (Bitmap b = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(b))
                    tiles.render(CellMask.WALL | CellMask.DIRECTION_MASK, g, Point.Empty);
                Assert.Equal(tile_color(3, 2), b.GetPixel(4, 4));   // embedded wall
                using (Graphics g = Graphics.FromImage(b))
                {
                    // Clearing first makes the pixel show only what the second render leaves, not
                    // the embedded wall from the first render.
                    g.Clear(Color.Transparent);
                    tiles.render(CellMask.WALL, g, Point.Empty);    // the transparent solo wall
                }
                Assert.Equal(0, b.GetPixel(4, 4).A);
            }
            File.Delete(path);
        }

        /// <summary>
        /// 30/7 matches no definition at all. 14/7 has proportions 2/1, but its height of 7 does
        /// not split evenly into that definition's rows.
        /// </summary>
        [Theory]
        [InlineData(30, 7, "No skin definition fits a picture of proportions 30/7")]
        [InlineData(14, 7, "The picture's height does not divide into the rows of its skin definition")]
        public void skin_common_rejects_a_sheet_of_a_wrong_size(int w, int h, string message)
        {
            string path = Path.Combine(Path.GetTempPath(), "bad" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap b = new Bitmap(w, h)) b.Save(path, ImageFormat.Png);
            SkinCommon.Exception e = Assert.Throws<SkinCommon.Exception>(() => new SkinCommon(new FilePath(path)));
            // The exception message is the reason, then ": ", then the picture's path.
            Assert.Equal(message + ": " + path, e.Message);
            File.Delete(path);
        }

        static Puzzle puzzle(params string[] lines)
        {
            // The puzzle is built from text rows with no source file and an empty header.
            return new Puzzle(new PuzzleSource(null, new PuzzleSource.Header(new string[0]), lines));
        }

        [Fact]
        public void puzzle_view_draws_with_the_builtin_skin_and_maps_points_to_cells()
        {
            using (PuzzleView v = new PuzzleView())
            using (Bitmap b = new Bitmap(100, 100))
            {
                // A 5x3 grid in 100x100 pixels gives 100 / 5 = 20-pixel cells, and 3 rows are 60
                // pixels tall, centred from y = 20 to y = 80. So (50, 5) is background, (50, 30)
                // is the wall in column 2, (27, 53) is the pusher, (50, 50) is the box and (70,
                // 50) is the goal.
                v.Size = new Size(100, 100);
                v.skin = new SkinBuiltin();
                v.set_background(null, Color.Black);
                v.puzzle = puzzle("#####", "#@$.#", "#####");  // 20-pixel cells from y = 20
                v.DrawToBitmap(b, new Rectangle(0, 0, 100, 100));
                Assert.Equal(Color.Black.ToArgb(), b.GetPixel(50, 5).ToArgb());
                Assert.Equal(Color.DimGray.ToArgb(), b.GetPixel(50, 30).ToArgb());
                Assert.Equal(Color.RoyalBlue.ToArgb(), b.GetPixel(27, 53).ToArgb());
                Assert.Equal(Color.Peru.ToArgb(), b.GetPixel(50, 50).ToArgb());
                Assert.Equal(Color.IndianRed.ToArgb(), b.GetPixel(70, 50).ToArgb());
                Assert.Equal(new Coord(2, 0), v.cell_at_point(new Point(50, 30)));
                // (99, 79) is the last pixel inside the grid, giving column 4, row 2. Points above
                // y = 20 or at y = 80 and below give a null coordinate.
                Assert.Equal(new Coord(4, 2), v.cell_at_point(new Point(99, 79)));
                Assert.True(v.cell_at_point(new Point(50, 10)).is_null());
                Assert.True(v.cell_at_point(new Point(50, 80)).is_null());
            }
        }

        [Fact]
        public void score_overlay_shows_the_scores_after_moves()
        {
            // Both moves push the box right, and the second lands it on the goal. So after the
            // refresh at least one scorer is expected to read 2.
            Game g = new Game(puzzle("######", "#@$ .#", "######"));
            ScoreOverlay o = new ScoreOverlay(SystemFonts.DefaultFont, Color.White, HorizontalAlignment.Right, g.scorers);
            g.move_pusher(Direction.right);
            g.move_pusher(Direction.right);
            o.refresh();
            foreach (Scorer s in g.scorers)
                Assert.Contains(s.get_name() + ": " + s.get_score(), o.text);
            Assert.Contains(": 2", o.text);
        }
    }
}
