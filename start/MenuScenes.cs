using System;
using System.Reflection;
using Game.UI;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Start
{
    /// <summary>
    /// The menu screens' scenes, as blank placeholders: each holds its view on a canvas, the rest wired blank by the
    /// engine stand-in; wired here is only what the code looks up or needs non-blank: the arrays and lists the editor
    /// filled, the images the options' toggles and the buttons the tutorial points at carry, and the HUD's fuel effect
    /// prefab ("UI/FuelEffect").
    /// </summary>
    public static class MenuScenes
    {
        public static void Register()
        {
            Host.RegisterPrefab("UI/FuelEffect", FuelEffect);
            Host.RegisterScene("SCR_MenuBackground3D", Background3D);
            Host.RegisterScene("SCR_MenuMain", () => Buttons(StartScene.Screen<MenuMainScreenView>("SCR_MenuMain"), "_buttonRace"));
            Host.RegisterScene("SCR_MenuHUD", Hud);
            Host.RegisterScreenScene("SCR_MenuBuyFuel", typeof(MenuBuyFuelScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_MenuCarGarage", typeof(MenuCarGarageScreenView), typeof(Canvas));
            Host.RegisterScene("SCR_MenuCarUpgrade", () => Fill(Buttons(StartScene.Screen<MenuCarUpgradeScreenView>("SCR_MenuCarUpgrade"), "_buttonBuyUpgrade", "_buttonClose"), "_listDummyUpgrades", "BRAKES", "ENGINE", "TURBO", "TRANSMISSION", "WHEELS", "NITRO"));
            Host.RegisterScene("SCR_MenuSelectGameMode", SelectGameMode);
            Host.RegisterScene("SCR_MenuOptions", Options);
            Host.RegisterScene("SCR_MenuRaceVersus", () => Buttons(StartScene.Screen<MenuRaceVersusScreenView>("SCR_MenuRaceVersus"), "_buttonOK", "_buttonUpgrade"));
            Host.RegisterScreenScene("SCR_GenericMessage", typeof(GenericMessageScreenView), typeof(Canvas));
            Host.RegisterScreenScene("SCR_Tutorial", typeof(TutorialScreenView), typeof(Canvas));
        }

        /// <summary>The showroom: a camera pose per angle, a name per race difficulty, and five bars per bars panel.</summary>
        private static void Background3D()
        {
            var view = StartScene.Screen<MenuBackground3DScreenView>("SCR_MenuBackground3D");
            Transform[] angles = (Transform[])Fill(view, "_cameraAngles", Enum.GetNames(typeof(MenuBackground3DScreenController.CameraAngle)));
            for (int i = 0; i < angles.Length; i++)
            {
                angles[i].position = new Vector3(4f * i, 2f, -6f);
                angles[i].rotation = Quaternion.Euler(10f, -20f * i, 0f);
            }
            Fill(view, "_difficulties", "Easy", "Normal", "Hard", "Impossible");
            foreach (string field in new[] { "_carBarsPanel", "_barsPanelCar1", "_barsPanelCar2" })
            {
                Component panel = Child(view, field, typeof(CarBarsPanel));
                Fill(panel, "_bars", "Speed", "Acceleration", "Drifting", "Handling", "Nitro");
                StartScene.Wire(view, field, panel);
            }
        }

        /// <summary>The game modes: the regular race's button, a name per difficulty, and the tournament panel prefab with its button.</summary>
        private static void SelectGameMode()
        {
            var view = StartScene.Screen<MenuSelectGameModeScreenView>("SCR_MenuSelectGameMode");
            Fill(Buttons(view, "_buttonRegularRace"), "_difficulties", "Easy", "Normal", "Hard");
            StartScene.Wire(view, "_tournamentPanelPrefab", Buttons(Child(view, "_tournamentPanelPrefab", typeof(SelectModeTournamentPanel)), "_buttonEnterTournament"));
        }

        /// <summary>The HUD: the fuel effect prefab, whose name the view reads to take its instances from "UI/".</summary>
        private static void Hud()
        {
            StartScene.Wire(StartScene.Screen<MenuHUDScreenView>("SCR_MenuHUD"), "_fuelEffectPrefab", Resources.Load<GameObject>("UI/FuelEffect"));
        }

        /// <summary>The options: the toggles show their state on their own image.</summary>
        private static void Options()
        {
            Buttons(StartScene.Screen<MenuOptionsScreenView>("SCR_MenuOptions"), "_toggleSound", "_toggleMusic", "_toggleNotifications");
        }

        /// <summary>Wires the owner's controls each with the image it is shown and tapped through, as a button's; returns the owner.</summary>
        public static Component Buttons(Component owner, params string[] fields)
        {
            foreach (string field in fields)
                StartScene.Wire(owner, field, Child(owner, field, typeof(ControlInput), typeof(Image)));
            return owner;
        }

        /// <summary>The HUD's fuel unit effect: it grows and fades.</summary>
        private static GameObject FuelEffect()
        {
            var effect = new GameObject("FuelEffect", typeof(Image), typeof(FuelEffect));
            StartScene.Wire(effect.GetComponent<FuelEffect>(), "_effectOnScaleDuration", 0.2f);
            StartScene.Wire(effect.GetComponent<FuelEffect>(), "_effectOnAlphaDuration", 0.3f);
            return effect;
        }

        /// <summary>A new object under the parent with the components; the first is returned.</summary>
        private static Component Child(Component parent, string name, params Type[] components)
        {
            var child = new GameObject(name.TrimStart('_'), components);
            child.transform.SetParent(parent.transform, false);
            return child.GetComponent(components[0]);
        }

        /// <summary>Sets an array or list field as the editor filled it: one element per name.</summary>
        private static object Fill(Component owner, string field, params string[] names)
        {
            FieldInfo info = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
            Type type = info.FieldType.IsArray ? info.FieldType.GetElementType() : info.FieldType.GetGenericArguments()[0];
            Array elements = Array.CreateInstance(type, names.Length);
            for (int i = 0; i < names.Length; i++)
                elements.SetValue(Element(type, owner, names[i]), i);
            info.SetValue(owner, info.FieldType.IsArray ? elements : Activator.CreateInstance(info.FieldType, elements));
            return elements;
        }

        /// <summary>
        /// A new object under the owner when the elements are components; else a new element with the name in its
        /// text field and a new object for each component it references.
        /// </summary>
        private static object Element(Type type, Component owner, string name)
        {
            if (typeof(Component).IsAssignableFrom(type))
                return Child(owner, name, type);
            object element = Activator.CreateInstance(type, true);
            foreach (FieldInfo part in type.GetFields())
            {
                if (part.FieldType == typeof(string))
                    part.SetValue(element, name);
                else if (typeof(Component).IsAssignableFrom(part.FieldType))
                    part.SetValue(element, Child(owner, name + part.Name, part.FieldType));
            }
            return element;
        }
    }
}
