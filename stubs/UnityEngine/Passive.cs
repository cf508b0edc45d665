// Stand-in for the Unity engine: rendering, audio, GUI, Android bridge and attribute types that only hold values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's passive types as plain value holders: nothing is drawn, played or sent to
	/// Java, and most members just store or return what they are given.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, Depth = 3, Nothing = 4 }
	public enum FilterMode { Bilinear = 1, Trilinear }
	public enum AudioRolloffMode { Linear = 1 }
	public enum AudioVelocityUpdateMode { Fixed = 1 }

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Cubemap : Texture
	{
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>The same object for the same name.</summary>
		public static Shader Find(string name)
		{
			Shader s;
			// An unknown name still makes a new shader here, where Unity returns null.
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public Vector2 mainTextureScale = Vector2.one, mainTextureOffset;

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			props[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			object t;
			return props.TryGetValue(propertyName, out t) ? t as Texture : null;
		}

		public void SetMatrix(string propertyName, Matrix4x4 matrix)
		{
			props[propertyName] = matrix;
		}
	}

	/// <summary>Holds one material unless given more; material and sharedMaterial are the same object.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] materials = { new Material() };

		/// <summary>
		/// Reading this returns the shared object itself, whereas Unity makes a copy for this
		/// renderer on first access.
		/// </summary>
		public Material material
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { materials = new[] { value }; }
		}

		public Material sharedMaterial
		{
			get { return material; }
			set { material = value; }
		}

		public Material[] sharedMaterials
		{
			get { return materials; }
			set { materials = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = g.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f;
		public bool loop, playOnAwake = true;
		public AudioRolloffMode rolloffMode;
		public AudioVelocityUpdateMode velocityUpdateMode;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class ParticleSystem : Component
	{
		public float emissionRate = 10f, startSize = 1f;

		public void Play()
		{
		}
	}

	public class LensFlare : Behaviour
	{
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		/// <summary>
		/// This always returns false because no button is drawn or clicked, while Unity returns
		/// true on the frame it is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption();
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}

	/// <summary>Calls into Java only write a log line.</summary>
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJava " + className + "." + methodName);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
