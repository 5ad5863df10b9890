/*
 * Plays the tutorial through the player. A helper goes from the menu past the two opening
 * messages, then the tests drag rings and check the labels, arrows and scene changes that follow.
 * The right ring, index 1, goes back by -149 degrees and the left ring, index 0, by 149. Doing the
 * left ring first is undone, and the first instruction is shown again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// The first instruction, checked when the tutorial opens and again after a wrong move is
        /// undone.
        /// </summary>
        const string Text1 = "First move: drag the RIGHT ring back. The arrows show which ball to drag and where it must go.";

        static Session Tutorial()
        {
            Session s = Session.AtMenu();
            s.Click("Tutorial");
            // Polls every tenth of a second, for up to ten seconds, until the game state turns to
            // playing.
            for (int i = 0; i < 100 && Session.State() != "ESTATE_PLAYING"; i++) s.Run("wait 0.1");
            Assert.Equal("ESTATE_PLAYING", Session.State());
            // The markers flicker for a second, then settle on the steady shader.
            Indicator marker = ((Indicator[])Session.Field(Session.Find<GameplayManager>(), "mIndicators"))[0];
            // The readings at 0.5 s and 1.5 s fall on either side of the shader switch.
            s.Run("wait 0.5");
            Assert.Equal("BallsPack/ToonLight Color Flicker", marker.renderer.material.shader.name);
            s.Run("wait 1");
            Assert.Equal("BallsPack/ToonLight Color", marker.renderer.material.shader.name);
            Assert.NotNull(Session.Drawn("label", "Welcome! Your goal is to put every ball back on the ring of its colour."));
            s.Click("Continue");
            Assert.NotNull(Session.Drawn("label", Text1));
            s.Click("Continue");
            // With no Continue button left, the tutorial waits for the first drag.
            Assert.Null(Session.Drawn("button", "Continue"));
            return s;
        }

        [Fact]
        public void TutorialRunsToItsEndWithTheTwoExpectedMoves()
        {
            Session s = Tutorial();
            // Two arrows are drawn for the expected move.
            Assert.Equal(2, GUI.Drawn.Count(d => d.text == "TutorialArrow"));
            // Negative degrees turn the ring clockwise on screen.
            s.DragRing(1, -149);
            Assert.NotNull(Session.Drawn("label", "Well done! That ball is back on the crossing the arrows showed."));
            Assert.Contains("object \"Indicator 3\"", s.Screen());
            s.Click("Continue");
            Assert.NotNull(Session.Drawn("label", "Second move: now drag the LEFT ring back. Follow the arrows again."));
            s.Click("Continue");
            s.DragRing(0, 149);
            Assert.NotNull(Session.Drawn("label", "Great! Every ball is back on the ring of its colour."));
            s.Click("Continue");
            s.Click("Continue");
            // The last two Continues close the final messages, and the wait covers the return to
            // the menu.
            s.Run("wait 2");
            Assert.Equal("Menu", Application.loadedLevelName);
            s.AssertNoExceptions();
        }

        [Fact]
        public void AWrongFirstMoveIsUndone()
        {
            Session s = Tutorial();
            // Dragging the left ring first is the wrong move: two seconds later the move count is
            // back to zero and the first instruction shows again.
            s.DragRing(0, 149);
            s.Run("wait 2");
            GameplayManager game = Session.Find<GameplayManager>();
            Assert.Equal(0, game.GetNumMovementsDone());
            Assert.NotNull(Session.Drawn("label", Text1));
            s.Click("Continue");
            s.DragRing(1, -149);
            Assert.NotNull(Session.Drawn("label", "Well done! That ball is back on the crossing the arrows showed."));
        }
    }
}
