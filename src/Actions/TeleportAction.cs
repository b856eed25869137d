using DRARAVAN.Avatars;
using DRARAVAN.Avatars.Actions;

namespace DRARAVAN.Games.AvatarSnowballFight.Actions
{
    /// <summary>
    /// Queued after a hit player's death animation: sends the player to a random spawn, with the
    /// teleport effect where it fell, and brings it back into play.
    /// </summary>
    public class TeleportAction : State
    {
        public override void Start(Avatar avatar)
        {
            PlayerEntity player = (PlayerEntity)avatar;
            AvatarSnowballFightGame.Instance.TeleportToRandomSpawn(player, true, false);
            player.IsActive = true;
            base.Start(avatar);
        }
    }
}
