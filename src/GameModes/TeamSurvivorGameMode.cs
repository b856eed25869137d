namespace DRARAVAN.Games.AvatarSnowballFight.GameModes
{
    /// <summary>
    /// Represents a team survivor game mode, which is two teams
    /// </summary>
    public abstract class TeamSurvivorGameMode : GameMode
    {
    }
}
