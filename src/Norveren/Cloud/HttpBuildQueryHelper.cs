using System;
using System.Collections;
using System.Collections.Generic;

namespace Norveren.Cloud
{
	/// <summary>
	/// Builds a URL query from nested parameters, as PHP's http_build_query does: a nested map
	/// becomes prefix[key]=value and a list prefix[0]=value, prefix[1]=..., with the brackets
	/// written as %5B and %5D. Values are percent-escaped; keys are written as given.
	/// For example {"a": 1, "b": {"c": "x y"}, "d": [5, 6]} with prefix "" gives
	/// "a=1&amp;b%5Bc%5D=x%20y&amp;d%5B0%5D=5&amp;d%5B1%5D=6".
	/// </summary>
	public static class HttpBuildQueryHelper
	{
		/// <summary>
		/// With an empty prefix the keys stand alone; otherwise each key is put in brackets after
		/// the prefix. Pairs keep the order of the map.
		/// </summary>
		public static string FormatDictionary(IDictionary<string, object> data, string prefix)
		{
			List<string> pairs = new List<string>();

			foreach (KeyValuePair<string, object> item in data)
			{
				string key = item.Key;
				if (prefix != string.Empty)
				{
					key = prefix + "%5B" + item.Key + "%5D";
				}
				_AddValue(pairs, key, item.Value);
			}

			return string.Join("&", pairs.ToArray());
		}

		/// <summary>
		/// Each element gets its index in brackets after the prefix, also when the prefix is empty.
		/// </summary>
		public static string FormatList(IList list, string prefix)
		{
			List<string> pairs = new List<string>();

			for (int i = 0; i < list.Count; i++)
			{
				_AddValue(pairs, prefix + "%5B" + i + "%5D", list[i]);
			}

			return string.Join("&", pairs.ToArray());
		}

		/// <summary>
		/// An empty nested map or list adds nothing; null is written as an empty value.
		/// </summary>
		private static void _AddValue(List<string> pairs, string key, object value)
		{
			string pair;

			if (value is IDictionary<string, object>)
			{
				pair = FormatDictionary((IDictionary<string, object>)value, key);
			}
			else if (value is IList)
			{
				pair = FormatList((IList)value, key);
			}
			else
			{
				string text = value == null ? string.Empty : value.ToString();
				pair = key + "=" + Uri.EscapeDataString(text);
			}

			if (pair != string.Empty)
			{
				pairs.Add(pair);
			}
		}
	}
}
