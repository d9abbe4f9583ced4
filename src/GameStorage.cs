/*
 * Persists only the levels-cleared count, as a single byte in a file in the application's isolated
 * user store. Reading returns a default SaveGameData when there is no store or no file. Writing
 * deletes any existing file and creates a fresh one.
 */
using System.IO.IsolatedStorage;
namespace CastleWar
{
  public static class GameStorage
  {
    const string ContainerName = "CastleWar";
    const string FileName = "saveData";
    public static SaveGameData SaveGameData
    {
      get
      {
        using (IsolatedStorageFile container = GetContainer())
        {
          if (container == null)
            return new SaveGameData();
          if (container.FileExists(FileName))
          {
            using (System.IO.Stream stream = container.OpenFile(FileName, System.IO.FileMode.Open))
            {
              int data = stream.ReadByte();
              // ReadByte returns -1 at end of stream, so an empty file reads as zero levels
              // cleared.
              if (data == -1)
                data = 0;
              return new SaveGameData() { levelsCleared = data };
            }
          }
          else
            return new SaveGameData();
        }
      }
      set
      {
        using (IsolatedStorageFile container = GetContainer())
        {
          if (container == null)
            return;
          if (container.FileExists(FileName))
            container.DeleteFile(FileName);
          // Only one byte is written, so only counts from 0 to 255 survive a round trip.
          using (System.IO.Stream stream = container.CreateFile(FileName))
            stream.WriteByte((byte)value.levelsCleared);
        }
      }
    }

    static IsolatedStorageFile GetContainer()
    {
      return IsolatedStorageFile.GetUserStoreForApplication();
    }
  }
}
