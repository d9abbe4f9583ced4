/*
 * Value-type save record holding a single count of cleared levels.
 */
using System.Xml.Serialization;

namespace CastleWar
{
    public struct SaveGameData
    {
        public int levelsCleared;
    }
}
