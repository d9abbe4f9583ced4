/*
 * Describes one game state as a set of settable properties: mode, on-screen text and where it
 * sits, starting pieces, required placements, a duration, and flags for generators, AI control,
 * reset, freeze and advancing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CastleWar
{
    public class GameState
    {
        public string Name { get; set; }

        public GameMode Mode { get; set; }

        public string Text { get; set; }

        public int TextX { get; set; }

        public int TextY { get; set; }

        public IList<GamePiece> Pieces { get; set; }

        public IList<Vector2> RequiredPlacement { get; set; }

        public double Duration { get; set; }

        /// <summary>
        /// Links to another GameState, so states can be chained into a sequence.
        /// </summary>
        public GameState Next { get; set; }

        public bool Player1Generator { get; set; }

        public bool Player2Generator { get; set; }

        public bool Reset { get; set; }

        public bool Freeze { get; set; }

        public bool Player1AI { get; set; }

        public bool Player2AI { get; set; }

        public bool TreasureGenerators { get; set; }

        public bool SteakGenerators { get; set; }

        public bool SkullGenerators { get; set; }

        public bool AdvanceWhenWallBuilt { get; set; }

        public bool Continue { get; set; }

        public bool Reward { get; set; }
    }
}
