/*
 * Network message that carries a player's kills, points and four power-up timers. Send fills one
 * shared instance from a player and sends it reliably in order. On receipt, RecieveData fills the
 * fields and ApplyScore writes them back onto a player and rebuilds the gun. SendData and
 * RecieveData must keep the same field order and types.
 */
#region Using Statements

using System;
using DRARAVAN;
using DRARAVAN.Collections.Generic;
using DRARAVAN.Collections.Queues;
using DRARAVAN.Drawing;
using DRARAVAN.Net.GamerServices;
using DRARAVAN.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input.Touch;


using DRARAVAN.Net;
using DRARAVAN.Net.Messages;
#endregion

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages
{
    public class ScoreMessage : Message
    {
        private int totalKills = 0;
        private int totalPoints = 0;
        private int points = 0;
        TimeSpan AccuracyTime = TimeSpan.Zero;
        TimeSpan SpeedTime = TimeSpan.Zero;
        TimeSpan StealthTime = TimeSpan.Zero;
        TimeSpan ShieldTime = TimeSpan.Zero;

        /// <summary>
        /// One instance shared by every Send; each call overwrites all fields before sending.
        /// </summary>
        static ScoreMessage Instance = null;

        private ScoreMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, PlayerEntity player)
        {
            if (Instance == null)
            {
                Instance = new ScoreMessage();
            }

            Instance.totalKills = player.Stats.Kills;
            Instance.totalPoints = player.Stats.TotalPoints;
            Instance.points = player.Points;
            Instance.AccuracyTime = player.AccuracyPowerUpTimer;
            Instance.SpeedTime = player.SpeedPowerUpTimer;
            Instance.StealthTime = player.StealthPowerUpTimer;
            Instance.ShieldTime = player.ShieldPowerUpTimer;

            Instance.DoSend(from);
        }

        /// <summary>
        /// Sent reliably and in order, so score updates arrive and apply in the order sent.
        /// </summary>
        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        /// <summary>
        /// Call after RecieveData. SetupGun runs last so the gun matches the player's level after
        /// the update.
        /// </summary>
        public void ApplyScore(PlayerEntity player)
        {
            player.Points = points;
            player.Stats.TotalPoints = totalPoints;
            player.Stats.Kills = totalKills;
            player.AccuracyPowerUpTimer = AccuracyTime;
            player.SpeedPowerUpTimer = SpeedTime;
            player.StealthPowerUpTimer = StealthTime;
            player.ShieldPowerUpTimer = ShieldTime;

            player.Gun.SetupGun();

        }

        protected override void RecieveData(PacketReader reader) 
        {
            totalKills = reader.ReadInt32();
            totalPoints = reader.ReadInt32();
            points = reader.ReadInt32();

            // Timers travel as float seconds. A timer of 12.5 s arrives as 12.5 s, but
            // sub-millisecond precision can be lost.
            AccuracyTime = TimeSpan.FromSeconds(reader.ReadSingle());
            SpeedTime = TimeSpan.FromSeconds(reader.ReadSingle());
            StealthTime = TimeSpan.FromSeconds(reader.ReadSingle());
            ShieldTime = TimeSpan.FromSeconds(reader.ReadSingle());
        }

        /// <summary>
        /// Writes three Int32 values and then four Singles, in the order RecieveData reads them.
        /// </summary>
        protected override void SendData(PacketWriter writer)
        {
            writer.Write(totalKills);
            writer.Write(totalPoints);
            writer.Write(points);

            writer.Write((float)AccuracyTime.TotalSeconds);

            writer.Write((float)SpeedTime.TotalSeconds);

            writer.Write((float)StealthTime.TotalSeconds);

            writer.Write((float)ShieldTime.TotalSeconds);
        }
    }
}
