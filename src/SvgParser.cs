/*
 * Loads the theme path + "map" SVG and fills the public lists, which stay filled until the next
 * Parse. Parse clears every list first, so parsing again replaces the old map rather than adding
 * to it. It runs as a coroutine that yields once, after all parsing, so callers read the lists
 * once it finishes. Each path with id "cavetop" goes into the cave lists. Every other path is
 * appended to the ground lists, with distances restarting at 0 for each path. Lines are "bridge"
 * or death, and circles are "oil" or coins with an integer data-value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

/// <summary>
/// Reads a map's SVG (ground and cave top paths, bridge and death lines, coin and oil circles)
/// into world lists: 1 unit = 1 world unit, y flipped.
/// </summary>
public class SvgParser {

	private static SvgParser mInstance = new SvgParser();

	public static SvgParser instance {
		get { return mInstance; }
	}

	public List<Vector2> pathVertices = new List<Vector2>();
	public List<float> pathVerticesDistances = new List<float>();
	public List<float> pathAngles = new List<float>();
	public List<Vector2> caveTopVertices = new List<Vector2>();
	public List<float> caveTopVerticesDistances = new List<float>();
	public List<float> caveTopAngles = new List<float>();
	public List<Vector2> bridgeList = new List<Vector2>();
	public List<Vector2> deathList = new List<Vector2>();
	public List<Vector2> coinList = new List<Vector2>();
	public List<int> coinValueList = new List<int>();
	public List<Vector2> oilList = new List<Vector2>();

	public IEnumerator Parse(string mapKey) {
		// Clearing here keeps the parallel lists in step: the vertex, distance and angle lists of
		// a path grow together.
		pathVertices.Clear(); pathVerticesDistances.Clear(); pathAngles.Clear();
		caveTopVertices.Clear(); caveTopVerticesDistances.Clear(); caveTopAngles.Clear();
		bridgeList.Clear(); deathList.Clear(); coinList.Clear(); coinValueList.Clear(); oilList.Clear();

		TextAsset svg = Resources.Load(MapsConfigLoader.instance.GetThemePath(mapKey) + "map") as TextAsset;
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(svg.text);

		foreach (XmlElement e in doc.GetElementsByTagName("path")) {
			if (e.GetAttribute("id") == "cavetop") {
				AddPath(e.GetAttribute("d"), caveTopVertices, caveTopVerticesDistances, caveTopAngles);
			} else {
				AddPath(e.GetAttribute("d"), pathVertices, pathVerticesDistances, pathAngles);
			}
		}
		// Pairs (start, end), sorted by start x.
		foreach (XmlElement e in Sorted(doc, "line", "x1")) {
			List<Vector2> list = e.GetAttribute("class") == "bridge" ? bridgeList : deathList;
			// The y coordinate is negated because SVG y grows downward and world y grows upward.
			list.Add(new Vector2(ToFloat(e, "x1"), -ToFloat(e, "y1")));
			list.Add(new Vector2(ToFloat(e, "x2"), -ToFloat(e, "y2")));
		}
		foreach (XmlElement e in Sorted(doc, "circle", "cx")) {
			Vector2 position = new Vector2(ToFloat(e, "cx"), -ToFloat(e, "cy"));
			if (e.GetAttribute("class") == "oil") {
				oilList.Add(position);
			} else {
				coinList.Add(position);
				// A coin circle without a data-value makes int.Parse throw, since every coin needs
				// a value.
				coinValueList.Add(int.Parse(e.GetAttribute("data-value")));
			}
		}
		yield return null;
	}

	// Two entries per segment (start, end), each with its distance along the path and the
	// segment's slope in degrees.
	private void AddPath(string d, List<Vector2> vertices, List<float> distances, List<float> angles) {
		// Splitting also removes the M and L letters, leaving a flat list of x and y numbers in
		// pairs.
		string[] numbers = d.Split(new char[] { ' ', ',', 'M', 'L' }, StringSplitOptions.RemoveEmptyEntries);
		float distance = 0;
		// For "M0,0 L3,4", numbers are [0,0,3,4], giving a = (0,0) and b = (3,-4). The angle is
		// atan2(-4,3), about -53.13 degrees, and the distances are 0 and 5. A trailing unpaired
		// number is ignored.
		for (int i = 2; i + 1 < numbers.Length; i += 2) {
			Vector2 a = new Vector2(ToFloat(numbers[i - 2]), -ToFloat(numbers[i - 1]));
			Vector2 b = new Vector2(ToFloat(numbers[i]), -ToFloat(numbers[i + 1]));
			float angle = Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
			vertices.Add(a); distances.Add(distance); angles.Add(angle);
			distance += Vector2.Distance(a, b);
			vertices.Add(b); distances.Add(distance); angles.Add(angle);
		}
	}

	private IEnumerable<XmlElement> Sorted(XmlDocument doc, string tag, string x) {
		// OrderBy is stable, so elements at equal x keep their document order.
		return doc.GetElementsByTagName(tag).Cast<XmlElement>().OrderBy(e => ToFloat(e, x));
	}

	private float ToFloat(XmlElement e, string name) {
		return ToFloat(e.GetAttribute(name));
	}

	private float ToFloat(string s) {
		// InvariantCulture makes "." the decimal separator whatever the machine's locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
