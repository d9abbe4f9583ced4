/*
 * Builds a GameStateManager from compiled content. It reads an Int32 count, then that many
 * game-state records, and hands each one to AddState in stream order. Each record's fields are
 * read in one fixed sequence, which must match the order they were written; a mismatch shifts
 * every later read. The piece and placement lists inside a record are both count-prefixed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CastleWar
{

    public class GameStateReader : ContentTypeReader<GameStateManager>
    {
        protected override GameStateManager Read(ContentReader input, GameStateManager existingInstance)
        {
            GameStateManager state = new GameStateManager();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                GameState gameState = ReadGameState(input);

                state.AddState(gameState);
            }

            return state;
        }

        private GameState ReadGameState(ContentReader input)
        {
            // Object initializers assign from top to bottom, so this listing defines the record's
            // binary layout. Mode is stored as an Int32 and cast straight to GameMode. Pieces
            // comes before RequiredPlacement, and four booleans come last.
            return new GameState
            {
                Name = input.ReadString(),
                Reward = input.ReadBoolean(),
                Continue = input.ReadBoolean(),
                AdvanceWhenWallBuilt = input.ReadBoolean(),
                TreasureGenerators = input.ReadBoolean(),
                SkullGenerators = input.ReadBoolean(),
                SteakGenerators = input.ReadBoolean(),
                Player1AI = input.ReadBoolean(),
                Player2AI = input.ReadBoolean(),
                Text = input.ReadString(),
                Duration = input.ReadDouble(),
                Mode = (GameMode)input.ReadInt32(),
                TextX = input.ReadInt32(),
                TextY = input.ReadInt32(),
                Pieces = ReadWalls(input),
                RequiredPlacement = ReadPlacement(input),
                Player1Generator = input.ReadBoolean(),
                Player2Generator = input.ReadBoolean(),
                Reset = input.ReadBoolean(),
                Freeze = input.ReadBoolean()
            };
        }

        private IList<Vector2> ReadPlacement(ContentReader input)
        {
            List<Vector2> placement = new List<Vector2>();
            // Reads a count followed by that many Vector2 values; a count of zero returns an empty
            // list.
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                placement.Add(input.ReadVector2());
            }

            return placement;
        }

        private IList<GamePiece> ReadWalls(ContentReader input)
        {
            List<GamePiece> walls = new List<GamePiece>();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // All four fields are read before the type is checked, so an entry with an
                // unrecognized type name is dropped and the stream stays aligned.
                string type = input.ReadString();
                int x = input.ReadInt32();
                int y = input.ReadInt32();
                // Owner is read for every entry but only Wall uses it; Steak, Treasure and Skull
                // leave it unset.
                Owner owner = (Owner)input.ReadInt32();
                if (type == "Wall")
                {

                    Wall wall = new Wall { X = x, Y = y, Owner = owner };
                    walls.Add(wall);
                }
                else if (type == "Steak")
                {
                    Steak steak = new Steak { X = x, Y = y };
                    walls.Add(steak);
                }
                else if (type == "Treasure")
                {
                    Treasure treasure = new Treasure { X = x, Y = y, };
                    walls.Add(treasure);
                }
                else if (type == "Skull")
                {
                    Skull skull = new Skull { X = x, Y = y };
                    walls.Add(skull);
                }
            }

            return walls;
        }
    }
}
