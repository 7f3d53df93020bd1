/*
 * A tree of JSON-like values, each node holding a DataType tag and one storage slot per kind.
 * Parse feeds MiniJSON output into the dictionary constructor, which walks it through _SavedData
 * to build nested nodes. Nodes can also be built with constructors, AddItem, the string indexer or
 * implicit conversions. ToJsonString writes the tree back as JSON, while ToString and the implicit
 * conversions read single values out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

public class DataObject
{
		public enum DataType { Null, Object, Array, String, Double, Bool };

		private List<DataObject> _arrayValue = new List<DataObject>();
		private Dictionary<string, DataObject> _objectValue = new Dictionary<string, DataObject> ();
		private string _stringValue;
		private double _doubleValue;
		private bool _boolValue;
		/// <summary>
		/// The tag decides which slot is meaningful. The As methods ignore it and return their slot
		/// whatever the tag, so a String node read with AsDouble yields 0.
		/// </summary>
		private DataType _type;

		public DataObject () 
		{ 
			_type = DataType.Null;
		}

		public DataObject (Dictionary<string,object> dictionary)
		{
			_type = DataType.Object;

			DataObject data = new DataObject ();

			foreach (string key in dictionary.Keys) {

					// JSON nulls are skipped, so such keys are absent rather than Null nodes:
					// {"a":null,"b":1} yields only key b.
					if(dictionary[key] == null)
						continue;

					data = _SavedData(dictionary[key]);
					_objectValue.Add(key, data);
			}
		}

		public DataObject(string stringVal) {
			_type = DataType.String;
			_stringValue = stringVal;
	    }
	
		public DataObject(double doubleVal) {
			_type = DataType.Double;
			_doubleValue = doubleVal;
	    }

		public DataObject(List<DataObject> dataObjectsArray) {
			_type = DataType.Array;
			_arrayValue = dataObjectsArray;
	    }

		public DataObject(Dictionary<string, DataObject> objectVal) {
			_type = DataType.Object;
			_objectValue = objectVal;
	    }

		public DataObject(bool boolVal) {
			_type = DataType.Bool;
			_boolValue = boolVal;
	    }

		public DataObject Parse(string parseString)
		{
			// The cast requires the top-level JSON value to be an object; an array or scalar at
			// the root throws InvalidCastException.
			Dictionary<string,object> outDict = (Dictionary<string,object>)MiniJSON.Json.Deserialize(parseString);
			return new DataObject (outDict);
		}

		public DataObject this [int index]
		{
			get { return _arrayValue [index]; }
			set { }
		}
	
		public DataObject this [string key]
		{
			get 
			{
				// Even a read retypes this node as Object and inserts an empty Null child for a
				// missing key, so reading node["x"] on {} later serializes as {"x":null}.
				_type = DataType.Object;
				
				if(!_objectValue.ContainsKey(key))
					_objectValue.Add(key, new DataObject());

				return _objectValue[key]; 
			}
			set 
			{ 
				_type = DataType.Object;
				
				if(_objectValue.ContainsKey(key))
					_objectValue[key] = value; 
				else
					_objectValue.Add(key, value);
			}
		}


		private DataObject _SavedData(object obj)
		{ 
			// Numbers arriving as double, int or long all become Double nodes. A List<object>
			// becomes an Array, and anything else is cast to Dictionary<string,object>, throwing
			// for other types. Example: {"n":2,"l":[true,"x"]} gives n as Double 2 and l as an
			// Array of Bool true and String x.
			DataObject data = new DataObject ();

			//--------для збереження обєкту , який ми передаємо в функцію--------

				if(obj is string)
						return data = obj.ToString();
				else if(obj is double)
						return data = Convert.ToDouble(obj);
				else if(obj is int)
						return data = Convert.ToDouble(obj);
				else if(obj is long)
						return data = Convert.ToDouble(obj);
				else if(obj is bool)
						return data = (bool)obj;

				else if(obj is List<object>)
						return data = _SavedDataObjectInList(obj);
				else return _SavedDataObjectInDictionary(obj) ;
			//-------------------------------------------------------------------
		}

		private DataObject _SavedDataObjectInDictionary(object data)
			{
					DataObject newData = new DataObject ();

					Dictionary<string,object> dataDict = (Dictionary<string,object>)data;

					foreach (string key in dataDict.Keys) {

							if(dataDict[key] == null)
									continue;
				
							DataObject dataInList = _SavedData(dataDict[key]);
							newData.AddItem(key, dataInList);
					}

					return newData;
			}
	
		private DataObject _SavedDataObjectInList(object listDataObject)
			{
					DataObject newData = new DataObject ();


					List<object> dataList = (List<object>)listDataObject;
					DataObject dataInList = new DataObject ();

					// Items are appended in list order, so array indices match the source.
					foreach(object dataObject in dataList)
					{
							dataInList = _SavedData(dataObject);
								newData.AddItem(dataInList);
					}
					
					return newData;
			}

		
		
		public DataType GetDataType()
			{
					return _type;
			}
	

		public string AsString()
			{
					return _stringValue;
			}
	
		public double AsDouble()
			{
					return _doubleValue;
			}

		public bool AsBool()
			{
					return _boolValue;
			}

		public Dictionary<string, DataObject> AsObject()
			{
					return _objectValue;
			}
	
		public List<DataObject> AsArray()
			{
					return _arrayValue;
			}
	
		public void AddItem(DataObject obj)
			{
					// Adding an item retypes the node as Array even if it held another kind of
					// value.
					_type = DataType.Array;
					_arrayValue.Add(obj);
			}
	
		public void AddItem(string key, DataObject obj)
			{
					_type = DataType.Object;
					// Dictionary.Add throws ArgumentException for a key already present, unlike
					// the indexer setter, which overwrites.
					_objectValue.Add(key, obj);
			}
	
		public bool ContainsKey(string key)
			{
					// Only Object nodes report keys, even when the dictionary slot has entries.
					if(_type != DataType.Object)
							return false;
					return _objectValue.ContainsKey(key);
			}
	
		public string ToJsonString()
			{
					// Strings are escaped by MiniJSON, and a null string is written as "". Doubles
					// use the invariant culture, so 1.5 is written 1.5 and never 1,5.
					if(_type == DataType.Bool)
							return (_boolValue) ? "true" : "false";
					else if(_type == DataType.String) 
							return MiniJSON.Json.Serialize(_stringValue ?? "");
					else if(_type == DataType.Double) 
							return _doubleValue.ToString(CultureInfo.InvariantCulture);
					else if(_type == DataType.Array) 
							return ArrayToString();
					else if(_type == DataType.Object) 
							return ObjectToString();
					else
							return "null";
			}
	
		private string ArrayToString()
			{
					StringBuilder sb = new StringBuilder();
					sb.Append('[');
	
					foreach(DataObject obj in _arrayValue)
					{
							sb.Append(obj.ToJsonString());
							sb.Append(',');
					}
					// Every element is followed by a comma and the last one is cut off: [1,true]
					// is built as "[1,true," then trimmed, and an empty array stays "[]".
					if(_arrayValue.Count > 0)
							sb.Remove(sb.Length - 1, 1);
					sb.Append(']');
	
					return sb.ToString();  
			}
	
		private string ObjectToString()
			{
					StringBuilder sb = new StringBuilder();
					sb.Append('{');
	
					foreach(KeyValuePair<string, DataObject> pair in _objectValue)
					{
							sb.Append(MiniJSON.Json.Serialize(pair.Key));
							sb.Append(':');
							sb.Append(pair.Value.ToJsonString());
							sb.Append(',');
					}
					if(_objectValue.Count > 0)
							sb.Remove(sb.Length - 1, 1);
					sb.Append('}');
	
					return sb.ToString();  
			}
	
		public override string ToString()
			{
					// Unlike ToJsonString, strings come back without quotes, bools as True or
					// False, and doubles in the current culture.
					if(_type == DataType.Bool)
							return _boolValue.ToString();
					else if(_type == DataType.Double) 
							return _doubleValue.ToString();
					else if(_type == DataType.String) 
							return _stringValue;
					else if(_type == DataType.Object || _type == DataType.Array)
							return ToJsonString();
					else return "null";
			}

		//-------------------------------------- implicit опрератори --------------------------------------//
		//--------------------------------------- для DataObject -----------------------------------------//
	
		public static implicit operator DataObject(string str) { return new DataObject (str); }

		public static implicit operator DataObject(double doubleVal) { return new DataObject (doubleVal); }
	
		/// <summary>
		/// The list passed in becomes the node's own storage, so later changes to it show up in the
		/// node.
		/// </summary>
		public static implicit operator DataObject(List<DataObject> array) { return new DataObject (array); }
	
		public static implicit operator DataObject(Dictionary<string, DataObject> obj) { return new DataObject (obj); }

		public static implicit operator DataObject(bool boolVal) { return new DataObject (boolVal); }

		//---------------------------------------- DataObject to values ------------------------------------//

		public static implicit operator string(DataObject obj) { return obj.ToString(); }

		/// <summary>
		/// These reads do not check the type, so a node of another kind gives the field's default,
		/// 0 or false.
		/// </summary>
		public static implicit operator double(DataObject obj) { return obj.AsDouble(); }

		public static implicit operator bool(DataObject obj) { return obj.AsBool(); }

		public static implicit operator List<DataObject>(DataObject obj) { return obj.AsArray(); }

		public static implicit operator Dictionary<string, DataObject>(DataObject obj) { return obj.AsObject(); }
}
