using System;

namespace Narcotics
{
    /// God mode (F7): NPCs and cameras ignore the player, no trespass, invincible, access
    /// everywhere, and test cash on enable. Toggle off puts the player's flags back as they were.
    internal static class GodMode
    {
        internal static bool On;
        // Given once on every enable; never taken back on disable.
        const int TestCash = 5000;

        // The player's flags as they were at toggle-on, restored at toggle-off.
        static bool _wasInvisible, _wasInvincible, _wasNoTrespass, _wasAccessEverywhere;

        internal static void Toggle()
        {
            try
            {
                Player p = Player.Instance;
                if (p == null) { Log("no player (load a game first)."); return; }
                // The toggle flips only with a player, so pressing the key in menus changes nothing.
                On = !On;
                if (On)
                {
                    _wasInvisible = p.invisible;
                    _wasInvincible = p.invincible;
                    _wasNoTrespass = p.noTrespass;
                    _wasAccessEverywhere = p.accessEverywhere;
                    Apply();
                    int cash = -1;
                    try { var gc = GameplayController.Instance; if (gc != null) { gc.AddMoney(TestCash); cash = gc.money; } } catch { }
                    Log("GOD MODE ON - invisible to NPCs/cameras, no trespass, invincible, access everywhere" + (cash >= 0 ? ", +" + TestCash + " test cash (now " + cash + ")" : "") + ". Press again to restore.");
                }
                else
                {
                    p.invisible = _wasInvisible;
                    p.invincible = _wasInvincible;
                    p.noTrespass = _wasNoTrespass;
                    p.accessEverywhere = _wasAccessEverywhere;
                    Log("GOD MODE OFF - player flags restored.");
                }
            }
            catch (Exception e) { Log("Toggle error: " + e.Message); }
        }

        /// Re-asserted every frame while on, since the game may reset these flags itself.
        internal static void Apply()
        {
            try
            {
                Player p = Player.Instance;
                if (!On || p == null) return;
                p.invisible = true;
                p.invincible = true;
                p.noTrespass = true;
                p.accessEverywhere = true;
            }
            catch { }
        }

        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][god] " + m); }
    }
}
