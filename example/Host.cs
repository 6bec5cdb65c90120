using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Bocchi.Example
{
    // Does the game's and the loader's part around the plug-in.
    public class Host
    {
        public readonly GameObject body = new GameObject("CommandoBody");
        public readonly GameObject model = new GameObject("CommandoModel");
        public readonly ModelLocator modelLocator;
        public readonly ModelSkinController skinController;
        public readonly Language language = new Language(new Dictionary<string, string> { ["COMMANDO_BODY_NAME"] = "Commando" });

        // Commando's body, whose model holds the default skin and seven renderers in its children; the
        // body catalog, with another body before Commando's; the game's unlockables.
        public Host()
        {
            modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            skinController = model.AddComponent<ModelSkinController>();
            skinController.skins = new[] { new SkinDef { name = "CommandoDefault" } };
            for (var i = 0; i < 7; i++)
            {
                var child = new GameObject("Mesh" + i);
                child.AddComponent<Renderer>();
                model.children.Add(child);
            }
            BodyCatalog.availability = new ResourceAvailability();
            BodyCatalog.bodyPrefabs = new[] { new GameObject("OtherBody"), body };
            BodyCatalog.skins = new[] { Array.Empty<SkinDef>(), skinController.skins };
            ContentManager.unlockableDefs = new[] { new UnlockableDef { cachedName = "OtherUnlockable" } };
        }

        // The loader: makes the plug-in and runs its Start, as the engine does.
        public void LoadPlugin()
        {
            var plugin = new GameObject("BepInEx_Manager").AddComponent<BocchiPlugin>();
            typeof(BocchiPlugin).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
        }

        // The game going on: the body catalog becomes available, then the language loads its strings.
        public void GoOn()
        {
            BodyCatalog.availability.MakeAvailable();
            language.LoadStrings();
        }
    }
}
