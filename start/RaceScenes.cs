using System.Linq;
using Game.Behaviours;
using Game.Documents;
using Game.Managers;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Start
{
    /// <summary>
    /// The race's screens and prefabs, as blank placeholders; and the circuits' levels, which are not written: each
    /// level the game's races name is a placeholder holding one circuit per name its races give, all on the plainest
    /// track that lets a race run: 150 m straight along +z, a 90-degree right turn of radius 60 m (its Begin box where
    /// it starts, its End box where it ends), then 525 m straight along +x, with the finish FinishMeters from the
    /// start. The first tutorial's circuits are loops: the spline closes back to the start and the race has no finish,
    /// as that tutorial ends its race itself.
    /// </summary>
    public static class RaceScenes
    {
        public const float FinishMeters = 600f;
        public const float ReferenceSpeedKmh = 90f;
        public const float ReferenceDriftAngle = 30f;

        private const string PrefabFinishLine = "Circuit/FinishLine";
        private const string PrefabSkidParticles = "Particles/SkidSmoke";
        private const string PrefabSkidMark = "Particles/SkidMark";

        public static void Register()
        {
            Host.RegisterScene("SCR_GameHUD", GameHUD);
            Host.RegisterScene("SCR_GameEndResult", EndResult);

            Host.RegisterPrefab("Pattern/Pattern", () => new GameObject("Pattern", typeof(PatternBehaviour)) { layer = StartScene.PatternLayer });
            Host.RegisterPrefab("Pattern/Cursor", Cursor);
            Host.RegisterPrefab("Pattern/NitroToken", NitroToken);
            Host.RegisterPrefab("Pattern/DriftLaneLock", () => new GameObject("DriftLaneLock", typeof(MeshFilter), typeof(MeshRenderer), typeof(DriftLaneLockBehaviour)));
            Host.RegisterPrefab("Particles/CarFX", () => new GameObject("CarFX", typeof(CarFXBehaviour)));
            Host.RegisterPrefab(PrefabSkidParticles, () => new GameObject("SkidSmoke", typeof(ParticleSystem)));
            Host.RegisterPrefab(PrefabSkidMark, () => new GameObject("SkidMark", typeof(MeshFilter), typeof(MeshRenderer), typeof(SkidMarkBehaviour)));
            Host.RegisterPrefab(PrefabFinishLine, FinishLine);

            foreach (string name in new[] { "InGameTextEffectNitro", "InGameTextEffectFinishWin", "InGameTextEffectFinishLose", "InGameTextEffectCombo" })
                Host.RegisterPrefab("UI/" + name, () => TextEffect(name, typeof(InGameTextEffect), 0.3f, 1f, 0.3f));
            Host.RegisterPrefab("UI/InGameCursorTextEffect", () => TextEffect("InGameCursorTextEffect", typeof(InGameCursorTextEffect), 0.2f, 0.5f, 0.3f));
        }

        /// <summary>
        /// RaceManager's serialized fields, as the first scene has them; and the cars of the game's data (read by
        /// DocumentManager, which the first scene creates before RaceManager), each a prefab "Cars/ClassId", and the
        /// levels its races name.
        /// </summary>
        public static void Wire(RaceManager raceManager)
        {
            StartScene.Wire(raceManager, "_layerMaskPattern", (LayerMask)(1 << StartScene.PatternLayer));
            StartScene.Wire(raceManager, "_prefabFinishLine", PrefabFinishLine);
            StartScene.Wire(raceManager, "_prefabSkidParticles", PrefabSkidParticles);
            StartScene.Wire(raceManager, "_prefabSkidMark", PrefabSkidMark);

            foreach (CarClass carClass in DocumentManager.Instance.CarClassesList)
                Host.RegisterPrefab("Cars/" + carClass.ClassId, Car);
            Host.RegisterPrefab("Cars/" + DocumentManager.GlobalParameters.TutorialCarClassId, Car);

            GlobalParameters parameters = DocumentManager.GlobalParameters;
            string[] loops = new[] { parameters.Tutorial1Race01, parameters.Tutorial1Race02, parameters.Tutorial1Race03 }
                .Select(id => DocumentManager.Instance.GetRace(id).Circuit).ToArray();
            foreach (IGrouping<string, Race> level in DocumentManager.Instance.RacesList.GroupBy(race => race.Scene))
            {
                string[] circuits = level.Select(race => race.Circuit).Distinct().ToArray();
                Host.RegisterScene(level.Key, () => Level(circuits, loops));
            }
        }

        /// <summary>A circuit level: the circuit's view, and each circuit under its own name.</summary>
        private static void Level(string[] circuits, string[] loops)
        {
            var root = new GameObject("ScreenObjects");
            Child<GameCircuitScreenView>(root.transform, "View", Vector3.zero);
            foreach (string name in circuits)
                Circuit(Point(root.transform, name, Vector3.zero), name, loops.Contains(name));
        }

        /// <summary>A circuit with its spline, its race camera and its turn.</summary>
        private static void Circuit(Transform parent, string name, bool loop)
        {
            var spline = new MegaSpline();
            foreach (Vector3 knot in new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 75), new Vector3(0, 0, 150),
                         new Vector3(60 - 60 * Mathf.Cos(Mathf.PI / 4), 0, 150 + 60 * Mathf.Sin(Mathf.PI / 4)), new Vector3(60, 0, 210) })
                spline.knots.Add(new MegaKnot(knot));
            for (int x = 135; x <= 585; x += 75)
                spline.knots.Add(new MegaKnot(new Vector3(x, 0, 210)));
            spline.closed = loop;
            float length = spline.CalcLength(10000);
            MegaShapeArc shape = Child<MegaShapeArc>(parent, "Shape", Vector3.zero);
            shape.splines.Add(spline);

            RaceCameraBehaviour camera = Child<RaceCameraBehaviour>(parent, "RaceCamera", Vector3.zero);
            StartScene.Wire(camera, "_camera", camera.gameObject.AddComponent<Camera>());

            TurnBehaviour turn = Child<TurnBehaviour>(parent, "Turn", Vector3.zero);
            StartScene.Wire(turn, "_begin", Box(turn, new Vector3(0, 0, 150), 0f));
            StartScene.Wire(turn, "_end", Box(turn, new Vector3(60, 0, 210), 90f));
            StartScene.Wire(turn, "_referenceSpeedKmh", ReferenceSpeedKmh);
            StartScene.Wire(turn, "_referenceDriftAngle", ReferenceDriftAngle);

            CircuitBehaviour circuit = Child<CircuitBehaviour>(parent, "Circuit", Vector3.zero);
            StartScene.Wire(circuit, "_name", name);
            StartScene.Wire(circuit, "_camera", camera);
            StartScene.Wire(circuit, "_shape", shape);
            StartScene.Wire(circuit, "_splineFinishPercentage", 100f * FinishMeters / length);
            StartScene.Wire(circuit, "_isLoop", loop);
            StartScene.Wire(circuit, "_turns", new[] { turn });
        }

        /// <summary>A box across the track at a point of it, turned to the track's heading.</summary>
        private static BoxCollider Box(TurnBehaviour turn, Vector3 position, float heading)
        {
            BoxCollider box = Child<BoxCollider>(turn.transform, "Box", Vector3.zero);
            box.transform.position = position;
            box.transform.rotation = Quaternion.Euler(0, heading, 0);
            box.center = Vector3.up;
            box.size = new Vector3(20, 6, 4);
            return box;
        }

        /// <summary>The HUD, with the six nitro conversion flip-books and the uber-nitro combo effect it animates.</summary>
        private static void GameHUD()
        {
            var view = StartScene.Screen<GameHUDScreenView>("SCR_GameHUD");
            var conversion = new ImageLooper[6];
            for (int i = 0; i < conversion.Length; i++)
                conversion[i] = Child<ImageLooper>(view.transform, "NitroConversionFX" + i, Vector3.zero);
            StartScene.Wire(view, "_nitroConversionFX", conversion);
            StartScene.Wire(view, "_uberNitroComboFX", new Graphic[] { Child<Image>(view.transform, "UberNitroComboFX", Vector3.zero) });
        }

        /// <summary>The end result, with the buttons the tutorial points at.</summary>
        private static void EndResult()
        {
            MenuScenes.Buttons(StartScene.Screen<GameEndResultScreenView>("SCR_GameEndResult"), "_buttonOK", "_buttonRetryFuel");
        }

        /// <summary>A car: root, drift pivot, chassis; the wheels on the pivot; the front point and chase camera anchor on the root.</summary>
        private static GameObject Car()
        {
            var car = new GameObject("Car");
            Transform pivot = Point(car.transform, "DriftPivot", Vector3.zero);
            CarBehaviour behaviour = car.AddComponent<CarBehaviour>();
            StartScene.Wire(behaviour, "_driftPivot", pivot);
            StartScene.Wire(behaviour, "_chassis", Point(pivot, "Chassis", Vector3.zero));
            StartScene.Wire(behaviour, "_wheelFrontLeft", Point(pivot, "WheelFrontLeft", new Vector3(-0.8f, 0.35f, 1.3f)));
            StartScene.Wire(behaviour, "_wheelFrontRight", Point(pivot, "WheelFrontRight", new Vector3(0.8f, 0.35f, 1.3f)));
            StartScene.Wire(behaviour, "_wheelRearLeft", Point(pivot, "WheelRearLeft", new Vector3(-0.8f, 0.35f, -1.3f)));
            StartScene.Wire(behaviour, "_wheelRearRight", Point(pivot, "WheelRearRight", new Vector3(0.8f, 0.35f, -1.3f)));
            StartScene.Wire(behaviour, "_pointFront", Point(car.transform, "PointFront", new Vector3(0f, 0.5f, 2.2f)));
            StartScene.Wire(behaviour, "_camera01", Point(car.transform, "Camera01", new Vector3(0f, 1.6f, -5.5f)));
            return car;
        }

        /// <summary>The cursor bar under the car, with its drift particles and the colours of the five drift ratings.</summary>
        private static GameObject Cursor()
        {
            var cursor = new GameObject("Cursor");
            PatternCursorBehaviour behaviour = cursor.AddComponent<PatternCursorBehaviour>();
            StartScene.Wire(behaviour, "_particlesDrift", new[] { Child<ParticleSystem>(cursor.transform, "ParticlesDrift", Vector3.zero) });
            StartScene.Wire(behaviour, "_colorsDrift", new[] { Color.red, Color.white, Color.green, Color.cyan, Color.yellow });
            return cursor;
        }

        /// <summary>A token: a flat unit square (scaled to the lane's width by the pattern) that the cursor's rays hit, and its two arrows.</summary>
        private static GameObject NitroToken()
        {
            var token = new GameObject("NitroToken", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, -0.5f) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            token.GetComponent<MeshFilter>().sharedMesh = mesh;
            token.GetComponent<MeshCollider>().sharedMesh = mesh;
            NitroTokenBehaviour behaviour = token.AddComponent<NitroTokenBehaviour>();
            StartScene.Wire(behaviour, "_meshRenderer", token.GetComponent<MeshRenderer>());
            StartScene.Wire(behaviour, "_arrowLeft", Part(token.transform, "ArrowLeft", Vector3.left, typeof(MeshFilter), typeof(MeshRenderer)));
            StartScene.Wire(behaviour, "_arrowRight", Part(token.transform, "ArrowRight", Vector3.right, typeof(MeshFilter), typeof(MeshRenderer)));
            return token;
        }

        /// <summary>The finish line: a box across the track, deep enough that a car's front point cannot step over it.</summary>
        private static GameObject FinishLine()
        {
            var line = new GameObject("FinishLine");
            BoxCollider box = Child<BoxCollider>(line.transform, "ColliderFinishLine", Vector3.zero);
            box.center = new Vector3(0f, 2f, 0f);
            box.size = new Vector3(30f, 8f, 4f);
            StartScene.Wire(line.AddComponent<FinishLineBehaviour>(), "_colliderFinishLine", box);
            return line;
        }

        private static GameObject TextEffect(string name, System.Type effect, float phase1, float phase2, float phase3)
        {
            var go = new GameObject(name, effect);
            Component component = go.GetComponent(effect);
            StartScene.Wire(component, "_phase1Duration", phase1);
            StartScene.Wire(component, "_phase2Duration", phase2);
            StartScene.Wire(component, "_phase3Duration", phase3);
            return go;
        }

        private static GameObject Part(Transform parent, string name, Vector3 position, params System.Type[] components)
        {
            var part = new GameObject(name, components);
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            return part;
        }

        private static Transform Point(Transform parent, string name, Vector3 position)
        {
            return Part(parent, name, position).transform;
        }

        private static T Child<T>(Transform parent, string name, Vector3 position) where T : Component
        {
            return Part(parent, name, position, typeof(T)).GetComponent<T>();
        }
    }
}
