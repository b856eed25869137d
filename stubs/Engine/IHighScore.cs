// Stand-in for the in-house engine's high-score entry contract (DRARAVAN): what HighScoreManager<T> needs of T.
using System;
using System.IO;

namespace DRARAVAN
{
    public interface IHighScore
    {
        /// <summary>One entry is kept for each name.</summary>
        string Name { get; }

        /// <summary>Of two entries with one name, the later one is kept.</summary>
        DateTime Recorded { get; }

        void Save(BinaryWriter writer);

        void Load(BinaryReader reader);
    }
}
