// Stand-in for the in-house engine's storage (DRARAVAN): each gamer's files in a folder under the user's data directory.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN
{
    /// <summary>
    /// Files go to &lt;LocalApplicationData&gt;/AvatarSnowballFight/&lt;gamertag&gt;/, or under the folder that the
    /// environment variable ASF_SAVE_DIR names.
    /// </summary>
    public class SaveManager
    {
        PlayerIndex _player;

        public bool StorageReady { get; private set; }

        public static string Root
        {
            get
            {
                return System.Environment.GetEnvironmentVariable("ASF_SAVE_DIR")
                    ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "AvatarSnowballFight");
            }
        }

        /// <summary>The folder of that gamer's files.</summary>
        public static string FolderOf(Gamer gamer)
        {
            string name = gamer.Gamertag;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(Root, name);
        }

        /// <summary>The one device there is is chosen at once for that player; then the callback runs.</summary>
        public void SelectStorageDevice(PlayerIndex player, Action<PlayerIndex> selected)
        {
            _player = player;
            StorageReady = true;
            selected(player);
        }

        public void SaveData(SignedInGamer gamer, string fileName, byte[] data)
        {
            Directory.CreateDirectory(FolderOf(gamer));
            File.WriteAllBytes(Path.Combine(FolderOf(gamer), fileName), data);
        }

        /// <summary>Reads a file of the gamer on the chosen player's pad; throws when there is none.</summary>
        public byte[] LoadData(string fileName)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[_player];
            if (!StorageReady || gamer == null)
            {
                throw new InvalidOperationException("No storage device is selected.");
            }
            return File.ReadAllBytes(Path.Combine(FolderOf(gamer), fileName));
        }

        /// <summary>Forgets the chosen device, so the next player chooses again.</summary>
        public void Clear()
        {
            StorageReady = false;
        }
    }
}
