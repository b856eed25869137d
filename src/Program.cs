using DRARAVAN.Profiling;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarSnowballFight
{
#if WINDOWS || XBOX_360
    static class Program
    {
        static void Main(string[] args)
        {
            DRARAVAN.Reflection.CommonAssembly.Initalize();
            DRARAVAN.Avatars.AvatarsAssembly.Initalize();

            TASGame.Run<AvatarSnowballFightGame>("http://www.game-site.example");
        }
    }
#endif
}
