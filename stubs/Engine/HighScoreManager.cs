// Stand-in for the in-house engine's high-score table (DRARAVAN): merged, ordered, trimmed, saved.
using System;
using System.Collections.Generic;
using System.IO;

namespace DRARAVAN
{
    public class HighScoreManager<T> where T : IHighScore, new()
    {
        readonly int _maxScores;
        readonly Comparison<T> _comparison;

        public HighScoreManager(int maxScores, Comparison<T> comparison)
        {
            _maxScores = maxScores;
            _comparison = comparison;
            Scores = new List<T>();
        }

        public List<T> Scores { get; private set; }

        /// <summary>
        /// Merges the batch and then the local entry into the table, one entry a name (the later
        /// record of a name wins; the local entry, the owner's own record, always wins for its
        /// name), then sorts and trims the table.
        /// </summary>
        public void UpdateScores(IEnumerable<T> scores, T localScore)
        {
            List<T> merged = new List<T>(Scores);
            foreach (T score in new List<T>(scores))
            {
                Merge(merged, score, false);
            }
            Merge(merged, localScore, true);
            merged.Sort(_comparison);
            if (merged.Count > _maxScores)
            {
                merged.RemoveRange(_maxScores, merged.Count - _maxScores);
            }
            Scores = merged;
        }

        static void Merge(List<T> table, T score, bool isLocal)
        {
            int index = table.FindIndex(delegate(T s) { return s.Name == score.Name; });
            if (index < 0)
            {
                table.Add(score);
            }
            else if (isLocal || score.Recorded > table[index].Recorded)
            {
                table[index] = score;
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Scores.Count);
            foreach (T score in Scores)
            {
                score.Save(writer);
            }
        }

        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<T> scores = new List<T>();
            for (int i = 0; i < count; i++)
            {
                T score = new T();
                score.Load(reader);
                scores.Add(score);
            }
            Scores = scores;
        }
    }
}
