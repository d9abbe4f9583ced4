using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace CastleWar.Pipeline
{
    /// <summary>
    /// The game states as written in GameState.xml: one State element a state, in order,
    /// its flags and values as attributes (absent ones false or 0), with Piece and Required children.
    /// </summary>
    public class GameStateSource
    {
        public XDocument Document { get; set; }
    }

    [ContentImporter(".xml", DisplayName = "Castle War GameState Importer", DefaultProcessor = "PassThroughProcessor")]
    public class GameStateImporter : ContentImporter<GameStateSource>
    {
        public override GameStateSource Import(string filename, ContentImporterContext context)
        {
            return new GameStateSource { Document = XDocument.Load(filename) };
        }
    }

    [ContentTypeWriter]
    public class GameStateWriter : ContentTypeWriter<GameStateSource>
    {
        private static readonly string[] Modes = { "StartScreen", "Start1Player", "Start2Player" };
        private static readonly string[] Owners = { "None", "PlayerOne", "PlayerTwo" };

        protected override void Write(ContentWriter output, GameStateSource value)
        {
            List<XElement> states = new List<XElement>(value.Document.Root.Elements("State"));
            output.Write(states.Count);
            foreach (XElement state in states)
            {
                output.Write((string)state.Attribute("Name"));
                foreach (string flag in new[] { "Reward", "Continue", "AdvanceWhenWallBuilt", "TreasureGenerators", "SkullGenerators", "SteakGenerators", "Player1AI", "Player2AI" })
                {
                    output.Write((bool?)state.Attribute(flag) ?? false);
                }
                output.Write((string)state.Attribute("Text") ?? string.Empty);
                output.Write((double?)state.Attribute("Duration") ?? 0);
                output.Write(Array.IndexOf(Modes, (string)state.Attribute("Mode")));
                output.Write((int?)state.Attribute("TextX") ?? 0);
                output.Write((int?)state.Attribute("TextY") ?? 0);

                List<XElement> pieces = new List<XElement>(state.Elements("Piece"));
                output.Write(pieces.Count);
                foreach (XElement piece in pieces)
                {
                    output.Write((string)piece.Attribute("Type"));
                    output.Write((int)piece.Attribute("X"));
                    output.Write((int)piece.Attribute("Y"));
                    output.Write(Math.Max(0, Array.IndexOf(Owners, (string)piece.Attribute("Owner"))));
                }

                List<XElement> required = new List<XElement>(state.Elements("Required"));
                output.Write(required.Count);
                foreach (XElement position in required)
                {
                    output.Write(new Vector2((int)position.Attribute("X"), (int)position.Attribute("Y")));
                }

                foreach (string flag in new[] { "Player1Generator", "Player2Generator", "Reset", "Freeze" })
                {
                    output.Write((bool?)state.Attribute(flag) ?? false);
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "CastleWar.GameStateReader, CastleWar";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "CastleWar.GameStateManager, CastleWar";
        }
    }
}
