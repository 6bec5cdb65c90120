using RoR2;
using System;
using System.Linq;

namespace Bocchi.Example
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Host();
            host.LoadPlugin();
            host.GoOn();

            // Commando's catalog index is 1, as Host puts OtherBody at 0.
            Console.WriteLine("CommandoBody skins, in its controller: " + Names(host.skinController.skins) + "; in BodyCatalog.skins: " + Names(BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(host.body)]));
            var skin = host.skinController.skins.FirstOrDefault(s => s.name == "BocchiSkin");
            if (skin == null)
            {
                return;
            }
            // An unset token reads back as itself; a missing unlockable prints none.
            Console.WriteLine("BocchiSkin: " + skin.nameToken + " reads \"" + host.language.GetLocalizedStringByToken(skin.nameToken) + "\"; base skin " + Names(skin.baseSkins)
                + "; icon " + skin.icon?.name + "; unlockable " + (skin.unlockableDef?.cachedName ?? "none"));
            foreach (var info in skin.rendererInfos)
            {
                Console.WriteLine("  renderer info: " + info.renderer.gameObject.name + ", " + info.defaultMaterial?.name + ", shader " + info.defaultMaterial?.shader.name);
            }
            foreach (var replacement in skin.meshReplacements)
            {
                Console.WriteLine("  mesh replacement: " + replacement.renderer.gameObject.name + ", " + replacement.mesh?.name);
            }
        }

        private static string Names(SkinDef[] skins) => string.Join(", ", skins.Select(s => s.name));
    }
}
