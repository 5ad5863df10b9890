/*
 * Plays relax mode. The selector stores its choices in PlayerPrefs and GO! loads the matching
 * scene. Each ring and ball choice is scrambled and then solved by dragging. UNDO, RESTART, NEW,
 * SOLVE, HELP, HOME and the music preview are checked against game state, score, drawn labels and
 * playing sounds. Solved is the finish test: it compares every Ball with its private starting
 * position.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RelaxTests
    {
        /// <summary>Every ball back where the scene put it, in order.</summary>
        static bool Solved()
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(Ball)).Cast<Ball>()
                .All(b => (b.transform.position - (Vector3)Session.Field(b, "m_InitialPos")).sqrMagnitude < 1e-3f);
        }

        [Theory]
        [InlineData(0, 0, "Level_10_2")]
        [InlineData(0, 1, "Level_12_2")]
        [InlineData(0, 2, "Level_16_2")]
        [InlineData(0, 3, "Level_20_2")]
        [InlineData(4, 0, "Level_14_3")]
        [InlineData(4, 1, "Level_16_3")]
        [InlineData(4, 2, "Level_18_3")]
        [InlineData(4, 3, "Level_20_3")]
        public void RelaxGameIsWonByDraggingTheRingsBack(int ringsDown, int ballsDown, string scene)
        {
            Session s = Session.RelaxGame(ringsDown, ballsDown);
            Assert.Equal(scene, Application.loadedLevelName);
            Assert.False(Solved());
            s.SolveByDragging();
            Assert.Contains("sound \"Win\"", s.Screen());
            // Solving first starts a replay with the win sound. Only after the 12 second wait is
            // the state ESTATE_YOU_WIN, and Solved is checked then, with the screen dump as the
            // failure message.
            Assert.Equal("ESTATE_REPLAYING", Session.State());
            s.Run("wait 12");
            Assert.Equal("ESTATE_YOU_WIN", Session.State());
            Assert.True(Solved(), s.Screen());
            s.AssertNoExceptions();
        }

        static object CurrentState() { return Session.Field(Session.Find<MainMenu>(), "m_CurrState"); }

        [Fact]
        public void SetupSavesItsChoicesAndGoLoadsThem()
        {
            Session s = Session.AtMenu(screen: "2048x1536");
            s.Click("Relax mode");
            s.Click("DOWN", 2);
            s.Click("DOWN", 2);
            // Two DOWN clicks on the moves column take it to its third entry, stored as 4 moves.
            Assert.Equal(4, PlayerPrefs.GetInt("0NUM_MOVES"));
            // Drag the balls column up by two cells (91.2 design pixels each, doubled on this screen)
            // to pick 16 balls.
            s.Run("down 642 716", "move 642 600", "move 642 500", "move 642 350", "up 642 350", "wait 1");
            Assert.Equal(16, PlayerPrefs.GetInt("0NUM_BALLS"));
            s.Click("BACK");
            s.Click("Relax mode");
            // Reopening the setup reads the stored choices back: index 2 in the balls column and
            // in the moves column, matching 16 balls and 4 moves.
            int[] selected = (int[])Session.Field(CurrentState(), "m_iSelected");
            Assert.Equal(new[] { 0, 2, 2, 0, 0 }, selected);
            s.Click("GO!");
            Assert.Equal("Level_16_2", Application.loadedLevelName);
            s.Run("wait 10");
            Assert.Equal(4, Session.Scramble().Length);
            // GO! loads the 16-ball, 2-ring scene, the scramble has the chosen 4 moves, and
            // RELAX_MODE is 1.
            Assert.Equal(1, PlayerPrefs.GetInt("RELAX_MODE"));
            s.AssertNoExceptions();
        }

        [Fact]
        public void AOneMoveScrambleFadesTheBoardIn()
        {
            Session s = Session.AtMenu();
            s.Click("Relax mode");
            s.ClickCentre(Session.Drawn("button", "GO!").rect);
            // The move count is changed after GO! is clicked and before the wait, and the one-move
            // scramble shows it is still read after the click.
            PlayerPrefs.SetInt("0NUM_MOVES", 1);
            s.Run("wait 10");
            Assert.Single(Session.Scramble());
            Assert.Equal("ESTATE_PLAYING", Session.State());
            // With a single move, the fade alpha is already near zero when play starts.
            Assert.True(Session.Find<FadeManager>().m_fAlpha < 0.05f);
            Assert.Contains("sound \"Na-04\"", s.Screen());
        }

        [Fact]
        public void MusicChoicePlaysAFiveSecondPreview()
        {
            Session s = Session.AtMenu();
            s.Click("Relax mode");
            s.Click("DOWN", 3);
            Assert.Equal(1, PlayerPrefs.GetInt("0MUSIC"));
            Assert.Contains("sound \"Ch-09\"", s.Screen());
            Assert.DoesNotContain("sound \"MenuMusic\"", s.Screen());
            // Four seconds after the choice, the preview has stopped and the menu music plays
            // again.
            s.Run("wait 4");
            Assert.DoesNotContain("sound \"Ch-09\"", s.Screen());
            Assert.Contains("sound \"MenuMusic\"", s.Screen());
        }

        [Fact]
        public void UndoTurnsTheLastMoveBackAndCostsPoints()
        {
            Session s = Session.RelaxGame();
            GameplayManager game = Session.Find<GameplayManager>();
            var scramble = Session.Scramble();
            // Turning scramble[1]'s ring by its angle plus 5 degrees counts as one move of two,
            // shown as "1/2". UNDO then returns the count to 0 and drops the score from 1000 to
            // 900.
            s.DragRing(scramble[1].ring, scramble[1].angle + 5);
            Assert.Equal(1, game.GetNumMovementsDone());
            Assert.NotNull(Session.Drawn("label", "1/2"));
            s.Click("UNDO");
            s.Run("wait 2");
            Assert.Equal(0, game.GetNumMovementsDone());
            Assert.Equal(1, game.GetUndosDone());
            Assert.Equal(900, game.GetScore());
            Assert.NotNull(Session.Drawn("label", "900"));
            s.SolveByDragging();
            Assert.Equal("ESTATE_REPLAYING", Session.State());
            s.AssertNoExceptions();
        }

        [Fact]
        public void MovesPastTheScrambleLengthCostPoints()
        {
            Session s = Session.RelaxGame();
            GameplayManager game = Session.Find<GameplayManager>();
            int ring = Session.Scramble()[1].ring;
            float slot = 36;
            // Each drag is 41 degrees (slot + 5). The first two moves stay within the scramble's
            // two and keep 1000. The third goes past it, costs 100 and shows "3/2".
            s.DragRing(1 - ring, slot + 5);
            s.DragRing(ring, slot + 5);
            Assert.Equal(1000, game.GetScore());
            s.DragRing(1 - ring, slot + 5);
            Assert.Equal(3, game.GetNumMovementsDone());
            Assert.Equal(900, game.GetScore());
            Assert.NotNull(Session.Drawn("label", "3/2"));
        }

        [Fact]
        public void SolvePlaysTheSolutionBack()
        {
            Session s = Session.RelaxGame();
            s.Click("SOLVE");
            Assert.Equal("ESTATE_RESOLVING", Session.State());
            s.Run("wait 10");
            Assert.True(Solved());
        }

        [Fact]
        public void NewMakesAnotherScrambleAndRestartReplaysTheSame()
        {
            Session s = Session.RelaxGame();
            GameplayManager game = Session.Find<GameplayManager>();
            var first = Session.Scramble();
            // The array reference is kept so that NotSame can show NEW builds a new solution
            // array; RESTART before it must give back the same scramble.
            object firstArray = Session.Field(game, "m_SolutionMovements");
            s.DragRing(0, 41);
            s.Click("RESTART");
            s.Run("wait 8");
            Assert.Equal(first, Session.Scramble());
            Assert.Equal(0, game.GetNumMovementsDone());
            Assert.Equal("ESTATE_PLAYING", Session.State());
            s.Click("NEW");
            s.Run("wait 8");
            Assert.NotSame(firstArray, Session.Field(game, "m_SolutionMovements"));
            Assert.Equal(2, Session.Scramble().Length);
            Assert.Equal("ESTATE_PLAYING", Session.State());
            s.SolveByDragging();
            Assert.Equal("ESTATE_REPLAYING", Session.State());
        }

        [Fact]
        public void HelpShowsTheOverlayAndHomeGoesBackToTheSetup()
        {
            Session s = Session.RelaxGame();
            s.Click("HELP");
            Assert.NotNull(Session.Drawn("label", "Drag a ring to turn it. The balls on the crossings move with the ring you turn."));
            s.Run("click 500 300", "wait 1");
            Assert.False(Session.Find<GameMenu>().IsActive());
            s.Click("HOME");
            s.Run("wait 2");
            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(MenuState.MenuType.MENU_SELECTOR, Session.Find<MainMenu>().GetCurrentStateType());
        }
    }
}
