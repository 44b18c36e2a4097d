using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrystalDash;
using Microsoft.Xna.Framework;

// The loader's part: construct the module, make its data from its types, load it.
CrystalDashModule module = new CrystalDashModule();
module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
module.Load();

// The game's part: a running player in the level dashes once.
string sid = args.Length > 0 ? args[0] : "Quanoren/CrystalDash/CrystalDash";
Console.WriteLine($"SID {sid}");
Level level = new Level { Session = new Session { Area = new AreaKey { SID = sid } } };
Player player = new Player { Scene = level, Speed = new Vector2(90, 0) };
player.DashBegin();
player.Speed = new Vector2(240, 0);
for (int frame = 1; frame <= 10; frame++) {
    if (frame == 4) player.DashEnd();
    player.Update();
    Console.WriteLine(frame < 4 ? $"dash frame {frame}: Speed {player.Speed}" : $"frame {frame - 3} after DashEnd: Speed {player.Speed}");
}
module.Unload();
