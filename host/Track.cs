using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// What a player sees of the track in a level, read from the scene: the player's car (track position,
	/// side) and, ahead of it, the objects that the mode played scores. Side is the track's trasversal:
	/// 0 on the centre line, positive to the right, 1 at the edge.
	/// </summary>
	public static class Track
	{
		/// <summary>Writes the car's line and one line an object ahead, nearest first; nothing outside a level.</summary>
		public static void Describe(TextWriter output)
		{
			Gameplay gameplay = Gameplay.Instance;
			if (gameplay == null || gameplay.playerRef == null || LevelRoot.Instance == null)
			{
				return;
			}
			float carPos, carSide;
			RacingManager.Instance.track.Project(gameplay.playerRef.transform.position, out carPos, out carSide);
			output.WriteLine("car: " + Number(carPos) + " m, side " + Side(carSide));
			Transform root = Scored(gameplay.gameplayType);
			if (root == null)
			{
				return;
			}
			List<KeyValuePair<float, string>> ahead = new List<KeyValuePair<float, string>>();
			foreach (Collider c in root.GetComponentsInChildren<Collider>())
			{
				float pos, side;
				RacingManager.Instance.track.Project(c.bounds.center, out pos, out side);
				if (c.enabled && pos > carPos)
				{
					ahead.Add(new KeyValuePair<float, string>(pos - carPos, "  " + c.name + ": " + Number(pos - carPos) + " m ahead, side " + Side(side)));
				}
			}
			ahead.Sort(Nearer);
			foreach (KeyValuePair<float, string> line in ahead)
			{
				output.WriteLine(line.Value);
			}
		}

		/// <summary>
		/// The level root's child holding what the mode scores: the gameplay names each after its mode (HAYBALES,
		/// SLALOM, BONUSES, RAMPS, TWOWHEELSRAMP, DRIFT, FIRERAMP); null for the races, which have none.
		/// </summary>
		static Transform Scored(Gameplay.GameplayType type)
		{
			foreach (Transform child in LevelRoot.Instance.transform)
			{
				if (child.name.StartsWith(type.ToString()))
				{
					return child;
				}
			}
			return null;
		}

		static int Nearer(KeyValuePair<float, string> a, KeyValuePair<float, string> b)
		{
			return a.Key.CompareTo(b.Key);
		}

		static string Number(float metres)
		{
			return metres.ToString("0.0", CultureInfo.InvariantCulture);
		}

		static string Side(float trasversal)
		{
			return trasversal.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture);
		}
	}
}
