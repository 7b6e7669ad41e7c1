// Replacement for UnboundLib: GameModeHooks, the names of the game-mode hooks.
namespace UnboundLib.GameModes
{
    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookGameEnd = "GameEnd";
        public const string HookPlayerPickStart = "PlayerPickStart";
        public const string HookPlayerPickEnd = "PlayerPickEnd";
        public const string HookRoundStart = "RoundStart";
        public const string HookRoundEnd = "RoundEnd";
        public const string HookPointStart = "PointStart";
        public const string HookPointEnd = "PointEnd";
        public const string HookBattleStart = "BattleStart";
    }
}
