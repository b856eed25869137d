using System;
using System.IO;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarSnowballFight
{
    /// <summary>
    /// One gamer's lifetime record: kept on the player, saved with the game and listed in the
    /// high-score table.
    /// </summary>
    public class SnowballPlayerStats : IHighScore
    {
        public string GamerTag = "";
        public DateTime DateRecorded;
        public DateTime TimeOfPurchase;
        public DateTime LastGameTime;
        public DateTime FirstPlayTime;
        public TimeSpan TimeInTrial;
        public TimeSpan TimeInFull;
        public TimeSpan TimeInMenu;
        public int TotalPoints;
        public int Kills;
        public int TargetsDown;
        public int ShotsFired;
        public int GamesPlayed;

        string IHighScore.Name
        {
            get { return GamerTag; }
        }

        /// <summary>
        /// The table keeps the later record of each other gamer. LastGameTime moves on with each round the
        /// owner starts, while DateRecorded keeps the first record's date once loaded.
        /// </summary>
        DateTime IHighScore.Recorded
        {
            get { return LastGameTime; }
        }

        /// <summary>
        /// Orders the high-score table: more total points first.
        /// </summary>
        public static int CompareByScore(SnowballPlayerStats a, SnowballPlayerStats b)
        {
            return b.TotalPoints.CompareTo(a.TotalPoints);
        }

        /// <summary>
        /// Load reads the fields back in exactly this order.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(GamerTag);
            writer.Write(DateRecorded.ToBinary());
            writer.Write(TimeOfPurchase.ToBinary());
            writer.Write(LastGameTime.ToBinary());
            writer.Write(FirstPlayTime.ToBinary());
            writer.Write(TimeInTrial.Ticks);
            writer.Write(TimeInFull.Ticks);
            writer.Write(TimeInMenu.Ticks);
            writer.Write(TotalPoints);
            writer.Write(Kills);
            writer.Write(TargetsDown);
            writer.Write(ShotsFired);
            writer.Write(GamesPlayed);
        }

        public void Load(BinaryReader reader)
        {
            GamerTag = reader.ReadString();
            DateRecorded = DateTime.FromBinary(reader.ReadInt64());
            TimeOfPurchase = DateTime.FromBinary(reader.ReadInt64());
            LastGameTime = DateTime.FromBinary(reader.ReadInt64());
            FirstPlayTime = DateTime.FromBinary(reader.ReadInt64());
            TimeInTrial = TimeSpan.FromTicks(reader.ReadInt64());
            TimeInFull = TimeSpan.FromTicks(reader.ReadInt64());
            TimeInMenu = TimeSpan.FromTicks(reader.ReadInt64());
            TotalPoints = reader.ReadInt32();
            Kills = reader.ReadInt32();
            TargetsDown = reader.ReadInt32();
            ShotsFired = reader.ReadInt32();
            GamesPlayed = reader.ReadInt32();
        }
    }
}
