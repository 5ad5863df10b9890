/*
 * Checks the game rules directly on a loaded relax level, using reflection to reach private
 * methods and fields. It covers the win condition of a single ring on two-ring and three-ring
 * boards, how AddMovement merges and wraps turns and charges extra moves, the constraints every
 * generated scramble obeys, and how the star count follows time, undos and moves. Balls are moved
 * between rings by hand, and saved moves are read back as signed angles, so each rule is tested
 * without playing a level.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules the relax and racing games rest on, checked on a loaded level.</summary>
    public class RulesTests
    {
        static GameplayManager Level(int ringsDown)
        {
            Session.RelaxGame(ringsDown);
            return Session.Find<GameplayManager>();
        }

        static object Call(object target, string method, params object[] args)
        {
            // Public and non-public instance methods are searched, so private generators such as
            // GenerateSolutionMovements can be called.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        static void Set(object target, string field, object value)
        {
            // Only non-public instance fields are searched, which is how private counters and
            // limits are set here.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>Moves a ball of the given colour into the ring, at the given shared place.</summary>
        static Ball Put(Circle ring, Ball.EBallType type, Ball.ESharedLocation location)
        {
            // Takes the first ball of the colour that is not already a child of the ring,
            // reparents it, and then sets its shared place.
            Ball ball = UnityEngine.Object.FindObjectsOfType(typeof(Ball)).Cast<Ball>().First(b => b.GetBallType() == type && b.transform.parent != ring.transform);
            ball.transform.parent = ring.transform;
            ball.SetShared(location);
            return ball;
        }

        static void OnlyOwnColour(Circle ring)
        {
            // Children are walked from last to first because unparenting one removes it and would
            // shift the indexes after it.
            for (int i = ring.transform.childCount - 1; i >= 0; i--)
                if (ring.transform.GetChild(i).GetComponent<Ball>().GetBallType() != ring.GetCircleType()) ring.transform.GetChild(i).parent = null;
        }

        [Fact]
        public void WinCheckOnTwoRingsWantsRedAtTheTopAndBlueAtTheBottom()
        {
            GameplayManager game = Level(0);
            Circle left = game.GetCircles()[0];
            OnlyOwnColour(left);
            // On two rings, a blue ball in the left ring still wins at SHARED_SE but fails at
            // SHARED_NE or when it is not on a crossing.
            Assert.True(left.CheckWinCondition());
            Ball blue = Put(left, Ball.EBallType.BLUE, Ball.ESharedLocation.SHARED_SE);
            Assert.True(left.CheckWinCondition());
            blue.SetShared(Ball.ESharedLocation.SHARED_NE);
            Assert.False(left.CheckWinCondition());
            blue.SetShared(Ball.ESharedLocation.NO_SHARED);
            Assert.False(left.CheckWinCondition());
        }

        [Fact]
        public void WinCheckOnThreeRingsWantsGreenAtNorthEastAndSouthWest()
        {
            GameplayManager game = Level(4);
            Circle right = game.GetCircles()[1];
            OnlyOwnColour(right);
            Ball green = Put(right, Ball.EBallType.GREEN, Ball.ESharedLocation.SHARED_NE);
            // On three rings, the right ring accepts green at NE or SW but not at SE. A red ball
            // is allowed at NW, but moving it to NE fails the ring again.
            Assert.True(right.CheckWinCondition());
            green.SetShared(Ball.ESharedLocation.SHARED_SW);
            Assert.True(right.CheckWinCondition());
            green.SetShared(Ball.ESharedLocation.SHARED_SE);
            Assert.False(right.CheckWinCondition());
            Ball red = Put(right, Ball.EBallType.RED, Ball.ESharedLocation.SHARED_NW);
            green.SetShared(Ball.ESharedLocation.SHARED_NE);
            Assert.True(right.CheckWinCondition());
            red.SetShared(Ball.ESharedLocation.SHARED_NE);
            Assert.False(right.CheckWinCondition());
        }

        static float[] Saved(GameplayManager game)
        {
            IList list = (IList)Session.Field(game, "m_SavedMovements");
            // Each saved move becomes its angle times its sign, so a turn of 14 degrees the other
            // way would read as -14.
            return list.Cast<object>().Select(m => (float)Session.Field(m, "fAngleMove") * (float)Session.Field(m, "fAngleSign")).ToArray();
        }

        [Fact]
        public void AddMovementMergesTurnsOfTheSameRingAndWrapsFullTurns()
        {
            GameplayManager game = Level(0);
            // A turn of -36 then +50 on the left ring merges into one 14 degree move. A 400 degree
            // turn of the right ring saves as 40, and a further full turn leaves 40 within float
            // tolerance. The score stays 1000 until the left turn of 72 adds a third saved move
            // and drops it to 900.
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_LEFT, -36, false);
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_LEFT, 50, true);
            Assert.Equal(new[] { 14f }, Saved(game));
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_RIGHT, 400, false);
            Assert.Equal(new[] { 14f, 40f }, Saved(game));
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_RIGHT, 360, true);
            Assert.Equal(40f, Saved(game)[1], 3);
            Assert.Equal(1000, game.GetScore());
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_LEFT, 72, false);
            Assert.Equal(900, game.GetScore());
        }

        [Fact]
        public void GeneratedScramblesFollowTheirRules()
        {
            GameplayManager game = Level(4);
            // For each ball count, the slot count in this list must never be used. A slot is 360 /
            // balls degrees, for example 36 for 10 balls, and each move must be from 1 to balls /
            // 2 slots.
            int[] slotsToIntersection = { 3, 4, 4, 4, 5, 5 };
            int[] balls = { 10, 12, 14, 16, 18, 20 };
            for (int b = 0; b < balls.Length; b++)
            {
                for (int run = 0; run < 20; run++)
                {
                    Call(game, "GenerateSolutionMovements", balls[b], 8);
                    var moves = Session.Scramble();
                    float slot = 360f / balls[b];
                    for (int i = 0; i < moves.Length; i++)
                    {
                        float slots = Mathf.Abs(moves[i].angle) / slot;
                        Assert.True(slots >= 1 && slots <= balls[b] / 2, "slots " + slots);
                        Assert.NotEqual(slotsToIntersection[b], Mathf.RoundToInt(slots));
                        // No ring turns twice in a row, and after rings 0 and 1 (in either order)
                        // the next move must turn ring 2.
                        if (i > 0) Assert.NotEqual(moves[i - 1].ring, moves[i].ring);
                        if (i > 1 && moves[i - 2].ring + moves[i - 1].ring == 1) Assert.Equal(2, moves[i].ring);
                    }
                }
            }
        }

        [Fact]
        public void StarsDependOnTimeUndosAndMoves()
        {
            GameplayManager game = Level(0);
            // With 2 moves allowed and 2 made, 900 seconds still gives 3 stars and 901 gives 2.
            // One undo also gives 2. A third move gives 1 even with undos back at 0.
            Set(game, "m_iAllowedMoves", 2);
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_LEFT, 36, false);
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_RIGHT, 36, false);
            Set(game, "m_fTimeToResolve", 900f);
            Assert.Equal(3, game.CalculateNumberOfStars());
            Set(game, "m_fTimeToResolve", 901f);
            Assert.Equal(2, game.CalculateNumberOfStars());
            Set(game, "m_fTimeToResolve", 10f);
            Set(game, "m_iUndosDone", 1);
            Assert.Equal(2, game.CalculateNumberOfStars());
            game.AddMovement(GameplayManager.ECirclePosition.ECIRCLE_LEFT, 36, false);
            Assert.Equal(1, game.CalculateNumberOfStars());
            Set(game, "m_iUndosDone", 0);
            Assert.Equal(1, game.CalculateNumberOfStars());
        }
    }
}
