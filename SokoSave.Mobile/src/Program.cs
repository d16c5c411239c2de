/*
 * Sets the preferences application id, runs pending upgrade steps, then starts the game form's
 * message loop.
 */
using ZenroNex.Core;
using System;
using System.Windows.Forms;

namespace SokoSave.Mobile
{
static class Program
{
    [MTAThread]
    static void Main()
    {
        Preferences.application_id = "ZenroNex.SokoSave";
        Upgrade upgrade = new Upgrade();
        upgrade.check();
        Application.Run(new GameForm());
    }
}
}
