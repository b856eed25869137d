/*
 * An empty abstract GameMode subclass that adds no members of its own.
 */
using Microsoft.Xna.Framework;
using DRARAVAN;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarSnowballFight.GameModes
{
    public abstract class TeamDeathMatchGameMode : GameMode
    {
    }
}
