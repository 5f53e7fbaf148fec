/*
 * Builds the car hierarchy in code: a root holding the driver script and its two sounds, and a
 * CarBody child holding the physics, Vehicle2D, and sphere children for the head and wheels.
 */
using UnityEngine;

static partial class Example
{
	// The car: a root with the driver script and sounds; CarBody with the body box, two wheels,
	// the driver's head above the body and a light that starts off.
	public static GameObject BuildCarPrefab(string carKey)
	{
		GameObject root = new GameObject(carKey);
		CarAndDriverScript car = root.AddComponent<CarAndDriverScript>();
		car.engineSoundSource = root.AddComponent<AudioSource>();
		car.engineSoundSource.clip = Clip("engine");
		car.skidSoundSource = root.AddComponent<AudioSource>();
		car.skidSoundSource.clip = Clip("skid");
		GameObject body = car.vehicleGameObject = Part(root, "CarBody", Vector3.zero);
		body.AddComponent<Rigidbody>();
		body.AddComponent<BoxCollider>().size = new Vector3(2.4f, 0.6f, 1);
		// The wheel names also serve as the keys that Vehicle2D.Drive looks up in fourWD.
		body.AddComponent<Vehicle2D>().parts.wheels = new[] { Wheel("Rear_Wheel", -0.85f), Wheel("Front_Wheel", 0.85f) };
		// CarAndDriverScript tests this sphere for overlaps each FixedUpdate.
		car.head = Part(body, "Head", new Vector3(-0.1f, 0.75f, 0)).AddComponent<SphereCollider>();
		car.head.radius = 0.25f;
		car.headLight = Part(body, "HeadLight", new Vector3(1.2f, 0, 0));
		// It stays inactive until TurnLightOn.
		car.headLight.SetActive(false);
		Host.MakePrefab(root);
		return root;

		static GameObject Part(GameObject parent, string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.transform.localPosition = position;
			return go;
		}

		// Unlike Part, this captures body, so it only works after body is assigned.
		Vehicle2D.Wheel Wheel(string name, float x)
		{
			SphereCollider sphere = Part(body, name, new Vector3(x, -0.4f, 0)).AddComponent<SphereCollider>();
			sphere.radius = 0.4f;
			return new Vehicle2D.Wheel { collider = sphere };
		}
	}
}
