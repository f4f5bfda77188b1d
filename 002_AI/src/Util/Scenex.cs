/*
 * Builds a slash-separated hierarchy path by recursing to the root first, so root World with child
 * Cam gives "/World/Cam"; a null GameObject gives the text "null".
 */
using System.Text;
using UnityEngine;

namespace Util
{
    public class Scenex
	{
		public static string GetPath(GameObject go)
		{
			if (null == go)
				return "null";
			return GetPath(go.transform);
		}

		public static string GetPath(Transform transform)
		{
			var builder = new StringBuilder();
			GetPath(transform, builder);
			return builder.ToString();
		}

		public static void GetPath(Transform transform, StringBuilder builder)
		{
			if (null != transform.parent)
			{
				GetPath(transform.parent, builder);
			}
			builder.Append('/');
			builder.Append(transform.name);
		}
    }
}
