/*
 * Exercises puzzle loading and the Game rules on a small board: moves and pushes, undo, redo and
 * history jumps, scores, dispositions, routing a box by clicks, and snapshot text. Sources come
 * from in-memory text through Input; the paths under DIR only name them. play feeds a move string
 * as one batch, with uppercase letters for pushes and lowercase for walks in the moves traced
 * here, and board turns the grid back into text shaped like BOARD for comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenroNex.Core;
using SokoSave.Core;

namespace SokoSave.Tests.Core
{
    public class GameTests
    {
        // Two boxes: (4,1) goes left onto (1,1); (3,2) goes down, then left onto (1,3).
        const string BOARD = "#######\n#.  $@#\n#  $  #\n#.    #\n#######";
        /// <summary>
        /// Traced from the pusher at (5,1): LLL pushes the first box to (1,1), r walks, D pushes
        /// the second box to (3,3), rd walks, LL pushes it to (1,3); 9 moves, 6 of them pushes.
        /// </summary>
        const string SOLUTION = "LLLrDrdLL";

        /// <summary>
        /// Nothing in these tests creates files in this folder; it only gives the sources their
        /// paths.
        /// </summary>
        static readonly string DIR = Path.Combine(Path.GetTempPath(), "sokotest");

        static PuzzleSource[] load(string text, string file)
        {
            return PuzzleLoader.load_puzzle_archive(new Input(text), new FilePath(Path.Combine(DIR, file)));
        }

        static Game game(string board = BOARD)
        {
            return new Game(new Puzzle(load("Title: Test\n" + board, "test.sok")[0]));
        }

        // As the program moves the pusher: one batch between begin and end.
        static void play(Game g, string moves)
        {
            g.begin_moving_pusher(false);
            foreach (char c in moves)
                g.move_pusher(PuzzleSource.classify_movement_token(c));
            g.end_moving_pusher();
        }

        static string board(Game g)
        {
            Puzzle p = g.puzzle;
            return string.Join("\n", Enumerable.Range(0, p.height).Select(y => new string(
                Enumerable.Range(0, p.width).Select(x => PuzzleSource.puzzle_token_char(p.grid[y, x])).ToArray())));
        }

        static int[] scores(Game g)
        {
            return g.scorers.Select(s => s.get_score()).ToArray();
        }

        [Fact]
        public void collection_and_single_puzzle_load_with_names_properties_and_boards()
        {
            // The author line at the top applies to both puzzles; each name is the index and the
            // title, whether from a Title line after a board or a quoted line before it.
            string text = "Author: Tester\n:: hidden\n\n; first\n#####\n#@$.#\n#####\nTitle: One\n\n'Second'\n######\n#@ $.#\n######\n";
            PuzzleSource[] set = load(text, "set.txt");
            Assert.Equal(2, set.Length);
            Assert.Equal(new[] { "1 \"One\"", "2 \"Second\"" }, set.Select(s => s.name));
            Assert.All(set, s => Assert.Equal("Tester", s.author));
            Assert.Equal(Path.Combine(DIR, "set.txt", "2"), set[1].path.full_name);
            Assert.Equal(6, new Puzzle(set[1]).width);
            Assert.Equal(PuzzleClassifier.Type.COLLECTION, PuzzleClassifier.classify(new Input(text)));

            PuzzleSource[] one = load("Title: First\n" + BOARD, "solo.sok");
            Assert.Single(one);
            // A single-puzzle file is named by its base name and title, and its path is the file
            // itself, with no index.
            Assert.Equal("solo \"First\"", one[0].name);
            Assert.Equal(Path.Combine(DIR, "solo.sok"), one[0].path.full_name);
            Puzzle p = new Puzzle(one[0]);
            Assert.Equal(7, p.width);
            Assert.Equal(5, p.height);
            Assert.True(p.is_box(new Coord(4, 1)) && p.is_goal(new Coord(1, 3)) && p.is_pusher(new Coord(5, 1)));
            Assert.False(p.is_multiban());
        }

        [Theory]
        [InlineData("#####\n#@$.#\n#####", PuzzleClassifier.Type.SINGLE)]
        [InlineData("@$____.", PuzzleClassifier.Type.SINGLE)]
        [InlineData("just some text\nno board", PuzzleClassifier.Type.NONE)]
        public void classifier_tells_single_from_none(string text, PuzzleClassifier.Type type)
        {
            Assert.Equal(type, PuzzleClassifier.classify(new Input(text)));
            // Text that classifies as a puzzle loads as exactly one; text with no board loads as
            // none.
            Assert.Equal(type == PuzzleClassifier.Type.NONE ? 0 : 1, load(text, "x.sok").Length);
        }

        [Fact]
        public void walk_push_undo_redo_replay_and_jump()
        {
            Game g = game();
            string start = board(g);
            play(g, "d");
            Assert.Equal("#######\n#.  $ #\n#  $ @#\n#.    #\n#######", board(g));
            // The square right of the pusher at (5,2) is wall, so the move is dropped and the
            // history stays at 1.
            play(g, "r");  // a wall
            Assert.Equal(1, g.history_max());
            Assert.True(g.undo());
            Assert.Equal(start, board(g));
            Assert.True(g.redo());
            Assert.False(g.can_redo());

            g.history_jump(0);
            Assert.Equal(start, board(g));
            Assert.False(g.can_undo());

            g.begin_replay();
            g.history_jump(g.history_max());
            g.end_replay();
            Assert.Equal(1, g.history_pos());
        }

        [Fact]
        public void trailing_walk_is_shortened_before_a_push()
        {
            Game g = game();
            // Each move is its own batch; a history of 9, the solution's length, shows the walk r,
            // l, r was cut to r before the push D.
            foreach (char c in "LLLrlrDrdLL")  // "rlr" walks where "r" does
                play(g, c.ToString());
            Assert.Equal(9, g.history_max());
            Assert.True(g.is_solved());
        }

        [Fact]
        public void solving_gives_solved_disposition_and_counts_scores()
        {
            Game g = game();
            Assert.Equal(PuzzleDisposition.NONE, g.get_disposition());
            // (5,3) is a corner with wall to the right and below and no goal; (1,2) lies along the
            // left wall between the two goals.
            Assert.True(g.puzzle.is_dead(new Coord(5, 3)));
            Assert.False(g.puzzle.is_dead(new Coord(1, 2)));

            play(g, SOLUTION.Substring(0, 4));
            Assert.False(g.is_solved());
            Assert.Equal(PuzzleDisposition.TOUCHED, g.get_disposition());
            play(g, SOLUTION.Substring(4));
            Assert.True(g.is_solved());
            Assert.Equal(PuzzleDisposition.SOLVED, g.get_disposition());

            // moves, pushes, pusher lines, box lines, walk/push transitions, box changes
            Assert.Equal(new[] { 9, 6, 6, 3, 5, 2 }, scores(g));
            g.history_jump(0);
            // At position 0 every score is 0; jumping back to 9 restores them all.
            Assert.Equal(new int[6], scores(g));
            g.history_jump(9);
            Assert.Equal(new[] { 9, 6, 6, 3, 5, 2 }, scores(g));
            Assert.Equal(new[] { "M", "P", "L", "B", "T", "F" }, g.scorers.Select(s => s.get_short_name()));
        }

        [Fact]
        public void smart_undo_and_redo_take_walk_and_pushes_as_one_batch()
        {
            Game g = game();
            play(g, SOLUTION);
            // Each batch here is a run of pushes with the walk that leads up to it: rdLL, then rD,
            // and LLL from the start.
            Assert.Equal(4, g.undo_batch_size());  // "rdLL"
            g.history_jump(9 - 4);
            Assert.Equal(2, g.undo_batch_size());  // "rD"
            Assert.Equal(4, g.redo_batch_size());
            g.history_jump(0);
            Assert.Equal(3, g.redo_batch_size());  // "LLL"
        }

        [Fact]
        public void clicked_box_is_routed_to_its_destination()
        {
            Game g = game();
            // The pusher stands right of the box at (4,1), so the route is three pushes left and
            // history_max ends at 3.
            g.click_non_destination(new Coord(4, 1));
            Assert.Equal(new Coord(4, 1), g.selected_box);
            Assert.True(g.is_destination(new Coord(1, 1)));
            Assert.False(g.is_destination(new Coord(5, 3)));  // dead corner
            List<Direction> path = g.click_destination(new Coord(1, 1)).ToList();
            g.begin_moving_pusher(true);
            foreach (Direction d in path)
                g.move_pusher(d);
            g.end_moving_pusher();
            Assert.True(g.puzzle.is_box(new Coord(1, 1)));
            Assert.Equal(3, g.history_max());
        }

        [Fact]
        public void snapshot_round_trip_and_broken_snapshots()
        {
            Game g = game();
            play(g, SOLUTION);
            bool solution;
            // A game with no moves yet has no snapshot.
            Assert.Null(game().create_snapshot(out solution));
            string snap = g.create_snapshot(out solution);
            Assert.True(solution);

            g.history_jump(5);
            string mid = g.create_snapshot(out solution);
            Assert.True(solution);  // the history still reaches the solution

            Game h = game();
            h.restore_snapshot(mid);
            Assert.Equal(5, h.history_pos());
            Assert.Equal(9, h.history_max());
            Assert.Equal(board(g), board(h));
            Assert.Equal(scores(g), scores(h));
            h.restore_snapshot(snap);
            Assert.True(h.is_solved());

            Assert.Throws<SokoException>(() => h.restore_snapshot("garbage"));
            // Corrupted move text, and below it a snapshot of another board, are both rejected.
            Assert.Throws<SokoException>(() => h.restore_snapshot(snap.Replace("LL", "Lx")));
            Assert.Throws<SokoException>(() => game("########\n#.  $@ #\n########").restore_snapshot(snap));
            Assert.True(h.is_solved());  // a failed restore leaves the game as it was
        }

        [Fact]
        public void puzzle_without_pusher_or_board_is_rejected_with_its_message()
        {
            // Building a game from a board with no pusher throws with this exact message; a source
            // whose only line holds no board is rejected by the Puzzle constructor with
            // PuzzleException instead.
            var e = Assert.Throws<SokoException>(() => game("#####\n#.$ #\n#####"));
            Assert.Equal("The puzzle has no pusher.", e.Message);
            Assert.Throws<PuzzleException>(() => new Puzzle(
                new PuzzleSource(null, new PuzzleSource.Header(new string[0]), new[] { "no board here" })));
        }
    }
}
