/*
 * Drives whole games through TestGame, which exposes the GameController, its state list and board,
 * steps simulated time with Run and gives input with Drag, Touch and the controller's buttons.
 * Each test follows one mode from start to finish and checks the current state name and controller
 * flags along the way. The modes covered are the title's self-play, the first tutorial, level
 * progression, the computer opponent's strength, challenges, two-player touch ownership, trial
 * limits and saved progress. Win plants a knight one square from the enemy king and Walls counts a
 * player's walls, and both are shared by several tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CastleWar.Minimax;
using Xunit;

namespace CastleWar.Tests
{
    /// <summary>
    /// The game's jobs, through GameController on the built GameState content, as CastleWar drives it.
    /// </summary>
    public class GameJobTests
    {
        private static void Win(TestGame game, Owner winner)
        {
            Position king = winner == Owner.PlayerOne ? game.Board.King2 : game.Board.King1;
            // The knight is placed on the square beside the enemy king on the attacker's side,
            // then the game runs 5 s so it can step onto the king.
            game.Board.AddPiece(new Knight { Owner = winner }, king.X, winner == Owner.PlayerOne ? king.Y - 1 : king.Y + 1);
            game.Run(5);
        }

        private static int Walls(TestGame game, Owner owner)
        {
            return game.Controller.GetPieces<Wall>().Count(w => w.Owner == owner);
        }

        [Fact]
        public void TheTitleGivesWayToTheComputerPlayingItselfAfterTenSeconds()
        {
            using (TestGame game = new TestGame(0))
            {
                Assert.True(game.Controller.IsTitleMode && game.Controller.RenderPlayerStart && !game.Controller.IsPlaying);
                // Nine seconds still falls within the title's ten-second wait, and no walls exist
                // yet.
                game.Run(9);
                Assert.True(game.Controller.IsTitleMode);
                Assert.Empty(game.Controller.GetPieces<Wall>());

                // Steps half a second at a time for up to 200 rounds, pausing 20 ms of real time
                // each round, until both computer players have walls.
                for (int i = 0; i < 200 && (Walls(game, Owner.PlayerOne) == 0 || Walls(game, Owner.PlayerTwo) == 0); i++)
                {
                    game.Run(0.5);
                    Thread.Sleep(20);
                }
                Assert.False(game.Controller.IsTitleMode);
                Assert.True(Walls(game, Owner.PlayerOne) > 0 && Walls(game, Owner.PlayerTwo) > 0);
            }
        }

        [Fact]
        public void OnePlayerQuestOnAFreshProfileWalksThroughTheFirstLevelsTutorial()
        {
            using (TestGame game = new TestGame(0))
            {
                int rewards = 0;
                game.Controller.OnReward += delegate { rewards++; };
                // Level index 0 is the first level; the test follows its tutorial state names.
                game.Controller.StartPlayerOneLevel(0);
                Assert.Equal("Level1", game.States.Current.Name);
                Assert.StartsWith("Welcome", game.Instruction);
                Assert.True(game.Controller.DisplayLevel && game.Controller.ShowContinueButton);

                game.Run(3.1);
                game.Controller.ContinueButton = true;
                game.Run(3);
                Assert.Equal("Level1Play", game.States.Current.Name);
                // After the intro and a continue, the play state requires a wall at (5,3).
                Assert.True(game.Controller.IsRequiredPlacement(5, 3));

                // A drag to (1,5) instead of the required square brings the WhereToPlaceWalls
                // hint; dragging to (5,3) then moves on to the second build step.
                game.Drag(1, 5);
                Assert.Equal("WhereToPlaceWalls", game.States.Current.Name);
                game.Drag(5, 3);
                game.Run(2);
                Assert.Equal("Level1Build2", game.States.Current.Name);
                Assert.False(game.Controller.IsRequiredPlacement(5, 3));

                // Drag takes x, y pairs along a path. These two drags build row 3 from x 0 to 6,
                // enclosing ground at (0,0), which becomes a generator.
                game.Drag(5, 3, 4, 3, 3, 3, 2, 3, 1, 3, 0, 3);
                game.Drag(5, 3, 6, 3);
                game.Run(12);
                Assert.Equal("KnightsCreated", game.States.Current.Name);
                Assert.True(game.Controller.IsEnclosed(0, 0, Owner.PlayerOne) && game.Controller.IsGenerator1(0, 0));

                game.Controller.ContinueButton = true;
                game.Run(1);
                Assert.Equal("WaitingForKnights", game.States.Current.Name);
                // Twenty seconds lets the generators produce knights, after which the tutorial has
                // granted exactly one reward.
                game.Run(20);
                Assert.Equal("KnightsReady", game.States.Current.Name);
                Assert.NotEmpty(game.Controller.GetPieces<Knight>());
                Assert.Equal(1, rewards);

                game.Controller.ContinueButton = true;
                game.Run(1);
                // Winning and pressing continue leads to Level2, with Level now 1 and both kings
                // placed again.
                Win(game, Owner.PlayerOne);
                game.Run(7);
                Assert.Equal("Level1AfterComplete", game.States.Current.Name);
                game.Controller.ContinueButton = true;
                game.Run(1);
                Assert.Equal("Level2", game.States.Current.Name);
                Assert.Equal(1, game.Controller.Level);
                Assert.Equal(2, game.Controller.GetPieces<King>().Count());
            }
        }

        [Fact]
        public void AGameStateWrittenWithoutADurationIsBuiltWithZero()
        {
            // The repository root, four directories above the test binaries.
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            string dir = Directory.CreateTempSubdirectory().FullName;
            // A one-state file with no Duration attribute.
            File.WriteAllText(Path.Combine(dir, "GameState.xml"), "<GameStates><State Name=\"Start\" Mode=\"StartScreen\" /></GameStates>");
            // Runs the MonoGame content builder through dotnet in the repository root with the
            // project's pipeline assembly, building the file inside the temporary directory that
            // the states are then loaded from.
            ProcessStartInfo mgcb = new ProcessStartInfo("dotnet") { WorkingDirectory = root };
            foreach (string argument in new[] { "mgcb", "/workingDir:" + dir, "/reference:" + root + "/src/Content/Pipeline/bin/CastleWar.Pipeline.dll",
                "/platform:DesktopGL", "/importer:GameStateImporter", "/processor:PassThroughProcessor", "/build:GameState.xml" })
            {
                mgcb.ArgumentList.Add(argument);
            }
            Process.Start(mgcb).WaitForExit();
            Assert.Equal(0, TestGame.LoadStates(dir).Current.Duration);
        }

        [Fact]
        public void AWonLevelCountsAsClearedAndStartsTheNextOneALostOneReturnsToTheTitle()
        {
            using (TestGame game = new TestGame(2))
            {
                int nextLevels = 0, gameOvers = 0;
                game.Controller.OnNextLevel += delegate { nextLevels++; };
                game.Controller.OnGameOver += delegate { gameOvers++; };
                // Level index 2 starts the plain OnePlayer state.
                game.Controller.StartPlayerOneLevel(2);
                Assert.Equal("OnePlayer", game.States.Current.Name);
                game.Run(3.5);

                // A win raises OnNextLevel at once and shows winner mode. After 7 s the next
                // level, index 3, is playing and LevelsCleared is 3.
                Win(game, Owner.PlayerOne);
                Assert.True(nextLevels == 1 && game.Controller.IsWinnerMode && game.Controller.Winner == Owner.PlayerOne);
                game.Run(7);
                Assert.Equal(3, game.Controller.LevelsCleared);
                Assert.Equal(3, game.Controller.Level);
                Assert.True(game.Controller.IsPlaying && !game.Controller.IsWinnerMode);

                game.Run(3.5);
                // A loss raises OnGameOver once. After 7 s the game is back on the title's start
                // screen with LevelsCleared unchanged.
                Win(game, Owner.PlayerTwo);
                Assert.Equal(1, gameOvers);
                game.Run(7);
                Assert.True(game.Controller.IsTitleMode && game.Controller.IsStartScreen);
                Assert.Equal(3, game.Controller.LevelsCleared);
            }
        }

        [Fact]
        public void TheComputerOpponentGrowsStrongerWithTheLevel()
        {
            using (TestGame game = new TestGame(20))
            {
                // Starts a level and reads the private ai2 field by reflection. For a PlayerAI it
                // returns the move-set object of its enumerator instead, so each assert names the
                // opponent's kind for that level.
                Func<int, object> opponent = level =>
                {
                    game.Controller.StartPlayerOneLevel(level);
                    object ai = TestGame.Get(game.Controller, "ai2");
                    return ai is PlayerAI ? TestGame.Get(TestGame.Get(ai, "gameStateEnumerator"), "moveSets") : ai;
                };
                // Level 3 gets DumbAI, levels 4 and 11 get grid move sets, and level 10 gets line
                // move sets.
                Assert.IsType<DumbAI>(opponent(3));
                Assert.IsType<GridMoveSets>(opponent(4));
                Assert.IsType<LineMoveSets>(opponent(10));
                Assert.IsType<GridMoveSets>(opponent(11));

                // At level 40, the search depth checked after 3.5 s of play is 3.
                opponent(40);
                game.Run(3.5);
                Assert.Equal(3, TestGame.Get(TestGame.Get(game.Controller, "ai2"), "maxDepth"));
            }
        }

        [Fact]
        public void AChallengeLetsTheComputerBuildItsFortressBeforeTheAttack()
        {
            using (TestGame game = new TestGame(0))
            {
                // ChallengeClick(0, 7) starts challenge mode with the level banner shown and play
                // already running.
                game.Controller.ChallengeClick(0, 7);
                Assert.True(game.Controller.IsChallengeMode && game.Controller.DisplayLevel && game.Controller.IsPlaying);
                Position king = game.Board.King1;
                game.Run(2);
                // A drag one square from player one's king while the banner is up places nothing,
                // while the computer's walls appear.
                game.Drag(king.X, king.Y + 1);
                game.Run(2);
                Assert.Equal(0, Walls(game, Owner.PlayerOne));
                Assert.True(Walls(game, Owner.PlayerTwo) > 0);

                // Waits up to 60 s, one second at a time, for the banner to go.
                for (int i = 0; i < 60 && game.Controller.DisplayLevel; i++)
                {
                    game.Run(1);
                }
                Assert.False(game.Controller.DisplayLevel);
                // The same drag now places exactly one PlayerOne wall.
                game.Drag(king.X, king.Y + 1);
                game.Run(2);
                Assert.Equal(1, Walls(game, Owner.PlayerOne));

                Win(game, Owner.PlayerOne);
                game.Run(7);
                // A challenge win returns to the title, unlike the level win that leads straight
                // to the next level.
                Assert.True(game.Controller.IsTitleMode && !game.Controller.IsChallengeMode);

                // Level index 7 is itself a challenge level.
                game.Controller.StartPlayerOneLevel(7);
                Assert.True(game.Controller.IsChallengeMode);
            }
        }

        [Fact]
        public void TwoPlayerDuelGivesEachTouchToThePlayerWhoseWallsOrCastleAreNearest()
        {
            using (TestGame game = new TestGame(0))
            {
                // PlayerTwoClick(0, 9) starts a two-player game on a 9-wide board with a tutorial
                // message that is gone after 9 s.
                game.Controller.PlayerTwoClick(0, 9);
                Assert.True(game.Controller.Mode == GameMode.Start2Player && game.Controller.BoardWidth == 9);
                Assert.Equal("TwoPlayerTutorial", game.States.Current.Name);
                Assert.NotNull(game.Instruction);
                game.Run(9);
                Assert.Equal("TwoPlayer", game.States.Current.Name);
                Assert.True(string.IsNullOrEmpty(game.Instruction));

                Position king1 = game.Board.King1, king2 = game.Board.King2;
                // A press diagonal to king 1 and one just before king 2 belong to those players;
                // the square two rows past king 1 belongs to neither player.
                Assert.Equal(Owner.PlayerOne, new TouchStateGroup(game.Touch(king1.X + 1, king1.Y + 1, TouchState.Pressed), game.Controller).Owner);
                Assert.Equal(Owner.PlayerTwo, new TouchStateGroup(game.Touch(king2.X, king2.Y - 1, TouchState.Pressed), game.Controller).Owner);
                Assert.Equal(Owner.None, new TouchStateGroup(game.Touch(king1.X, king1.Y + 2, TouchState.Pressed), game.Controller).Owner);
                // A press at screen y 0 maps to board row 10 and is on screen, while one at y 110
                // falls outside.
                TouchPosition top = new TouchPosition(5, 0, TouchState.Pressed, 0, 0, 9, 11, 10);
                Assert.True(top.OnScreen && top.Y == 10);
                Assert.False(new TouchPosition(5, 110, TouchState.Pressed, 0, 0, 9, 11, 10).OnScreen);

                // Each player drags one square from their own king, giving one wall each.
                game.Drag(king2.X, king2.Y - 1);
                game.Drag(king1.X, king1.Y + 1);
                game.Run(2);
                Assert.Equal(1, Walls(game, Owner.PlayerOne));
                Assert.Equal(1, Walls(game, Owner.PlayerTwo));
            }
        }

        [Fact]
        public void TheTrialSendsPlayersBackToTheTitleFromTheSeventeenthLevel()
        {
            // The framework's trial flag must read true in the test run.
            Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
            using (TestGame game = new TestGame(20))
            {
                game.Controller.IsTrial = true;
                // Index 15 still plays; index 16, the seventeenth level, shows the trial notice
                // and drops back to the title.
                game.Controller.StartPlayerOneLevel(15);
                Assert.True(game.Controller.IsPlaying && !game.TrialShown);
                game.Controller.StartPlayerOneLevel(16);
                Assert.True(game.TrialShown && game.Controller.IsTitleMode && !game.Controller.IsPlaying);
            }
        }

        [Fact]
        public void ClearedLevelsAreKeptAndReadAgainAtTheNextStart()
        {
            using (TestGame game = new TestGame(5))
            {
                // Winning level index 1 leaves LevelsCleared at 5, while winning index 5 raises it
                // to 6.
                game.Controller.StartPlayerOneLevel(1);
                game.Run(3.5);
                Win(game, Owner.PlayerOne);
                game.Run(7);
                Assert.Equal(5, game.Controller.LevelsCleared);
                game.Controller.StartPlayerOneLevel(5);
                game.Run(3.5);
                Win(game, Owner.PlayerOne);
                game.Run(7);
            }
            // Checked after the using block has disposed the game: both the saved data and a fresh
            // GameController show 6.
            Assert.Equal(6, GameStorage.SaveGameData.levelsCleared);
            Assert.Equal(6, new GameController(TestGame.LoadStates(), null).LevelsCleared);
        }
    }
}
