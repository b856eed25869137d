/*
 * Keeps the round phase and its timer in step across the session. Send records whether the game is
 * reviewing or playing, along with the time left, into one shared instance and transmits it. On
 * receipt, ApplyStateChanges switches the local round if needed and then copies the timer. The
 * wire format is an int32 state id followed by the seconds as a double.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarSnowballFight.Network.Messages 
{
    public class GameStateMessage : DRARAVAN.Net.Message
    {
        private enum GameStateID
        {
            Review,
            Playing,
        }
        private GameStateID StateID;
        private TimeSpan _timeLeft;

        private GameStateMessage() { }
        static GameStateMessage Instance;
        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.InOrder | SendDataOptions.ReliableInOrder; }
        }
        public static void Send(LocalNetworkGamer from, AvatarSnowballFightGame game)
        {
            if (Instance == null)
            {
                Instance = new GameStateMessage();
            }
            // In any other state the fields keep whatever the previous Send stored, because the
            // instance is shared.
            if (game.CurrentGameState is ReviewState)
            {
                Instance.StateID = GameStateID.Review;
                ReviewState state = ((ReviewState)game.CurrentGameState);
                Instance._timeLeft = state.reviewTime;
            }
            else if (game.CurrentGameState is PlayingState)
            {
                Instance.StateID = GameStateID.Playing;
                Instance._timeLeft = game._gameMode.TimeRemaining;                
            }
            Instance.DoSend(from);

        }

        public void ApplyStateChanges(AvatarSnowballFightGame game)
        {
            switch (StateID)
            {
                case GameStateID.Review :
                    if (!(game.CurrentGameState is ReviewState))
                    {
                        // EndRound must leave the game in ReviewState, or the cast below throws
                        // InvalidCastException.
                        game.EndRound();
                    }
                    ReviewState state = ((ReviewState)game.CurrentGameState);
                    state.reviewTime = _timeLeft;
                    break;
                case GameStateID.Playing:
                    if (!(game.CurrentGameState is PlayingState))
                    {
                        game.StartRound();
                    }
                    // The setter stores elapsed as GameLength minus the value. With a 10-minute
                    // length, receiving 90 seconds sets elapsed to 8:30.
                    game._gameMode.TimeRemaining = _timeLeft;
                    break;
            }
            
            
        }

        protected override void RecieveData(PacketReader reader)
        {
            // This reads in the same order and types that SendData writes. Changing one side alone
            // breaks the message.
            StateID = (GameStateID)reader.ReadInt32();
            _timeLeft = TimeSpan.FromSeconds(reader.ReadDouble());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)StateID);
            writer.Write(_timeLeft.TotalSeconds);
        }
    }
}
