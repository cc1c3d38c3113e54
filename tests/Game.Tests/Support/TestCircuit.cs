using Game.Behaviours;
using Game.Start;
using Game.UI;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A small circuit level, registered as the scene of a race: 150 m straight along +z, a 90-degree right turn of
    /// radius 60 m (its Begin box where it starts, its End box where it ends), then 525 m straight along +x, with the
    /// finish FinishMeters from the start. The scene holds the circuit's view, the CircuitBehaviour named as the race's
    /// circuit with its spline, the race camera and the turn. As a loop, the spline closes back to the start and the
    /// race has no finish: it goes on until something else ends it.
    /// </summary>
    public static class TestCircuit
    {
        public const float FinishMeters = 600f;
        public const float ReferenceSpeedKmh = 90f;
        public const float ReferenceDriftAngle = 30f;

        public static void Register(Documents.Race race, bool loop = false)
        {
            Host.RegisterScene(race.Scene, () => Build(race.Circuit, loop));
        }

        private static void Build(string name, bool loop)
        {
            var root = new GameObject("ScreenObjects");
            Add<GameCircuitScreenView>(root, "View");

            var spline = new MegaSpline();
            foreach (Vector3 knot in new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 75), new Vector3(0, 0, 150),
                         new Vector3(60 - 60 * Mathf.Cos(Mathf.PI / 4), 0, 150 + 60 * Mathf.Sin(Mathf.PI / 4)), new Vector3(60, 0, 210) })
                spline.knots.Add(new MegaKnot(knot));
            for (int x = 135; x <= 585; x += 75)
                spline.knots.Add(new MegaKnot(new Vector3(x, 0, 210)));
            spline.closed = loop;
            float length = spline.CalcLength(10000);
            MegaShapeArc shape = Add<MegaShapeArc>(root, "Shape");
            shape.splines.Add(spline);

            RaceCameraBehaviour camera = Add<RaceCameraBehaviour>(root, "RaceCamera");
            StartScene.Wire(camera, "_camera", camera.gameObject.AddComponent<Camera>());

            TurnBehaviour turn = Add<TurnBehaviour>(root, "Turn");
            StartScene.Wire(turn, "_begin", Box(turn, new Vector3(0, 0, 150), 0f));
            StartScene.Wire(turn, "_end", Box(turn, new Vector3(60, 0, 210), 90f));
            StartScene.Wire(turn, "_referenceSpeedKmh", ReferenceSpeedKmh);
            StartScene.Wire(turn, "_referenceDriftAngle", ReferenceDriftAngle);

            CircuitBehaviour circuit = Add<CircuitBehaviour>(root, "Circuit");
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
            var box = new GameObject("Box").AddComponent<BoxCollider>();
            box.transform.SetParent(turn.transform, false);
            box.transform.position = position;
            box.transform.rotation = Quaternion.Euler(0, heading, 0);
            box.center = Vector3.up;
            box.size = new Vector3(20, 6, 4);
            return box;
        }

        private static T Add<T>(GameObject root, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }
    }
}
