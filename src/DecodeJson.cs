/*
 * Wraps a parsed LitJson node for typed lookups. begin parses a string, get<T> reads a child by
 * string key or int index and converts it, and getCount gives the node's size. Failures never
 * reach the caller; they come back as null or default(T).
 */
using LitJson;


public class DecodeJson
{
	System.Exception m_nextException;
	JsonData m_data;

	/// <summary>
	/// Returns null for an empty string or for text the parser rejects; the parse error is only
	/// logged.
	/// </summary>
	public static DecodeJson begin(string __str) 
	{
		DecodeJson _json = null;
		if(__str != "")
		{
			try
			{
				_json = new DecodeJson(JsonMapper.ToObject(__str));
			}
			catch(System.Exception _e)
			{
				UnityEngine.Debug.Log(_e);
			}
		}


		return _json;
	}

	/// <summary>
	/// Get the specified __key.
	/// </summary>
	/// <param name="__key">Key, string or int is ok</param>
	/// <typeparam name="T">if T doesn't match the json type, default(T) is returned</typeparam>
	public T get<T>(object __key)
	{
		// null here means the key was missing, the lookup threw, or the key was neither string nor
		// int.
		JsonData _json = tryGet(__key);

		if(_json != null)
		{
			// A scalar asked for as DecodeJson falls through to default(T), which is null.
			if(typeof(T) == typeof(DecodeJson))
			{
				if(_json.IsArray || _json.IsObject)
				{
					return (T)System.Convert.ChangeType(new DecodeJson(_json), typeof(T));
				}
			}
			if(typeof(T) == typeof(string) && _json.IsString)
			{
				return (T)System.Convert.ChangeType((string)_json, typeof(T));
			}
			if(typeof(T) == typeof(int) && _json.IsInt)
			{
				return (T)System.Convert.ChangeType((int)_json, typeof(T));
			}
			if(typeof(T) == typeof(bool) && _json.IsBoolean)
			{
				return (T)System.Convert.ChangeType((bool)_json, typeof(T));
			}
			// A float may come from a JSON double or a JSON int, so 3 and 3.5 both convert; the
			// other types need the exact JSON kind.
			if(typeof(T) == typeof(float))
			{
				if(_json.IsDouble)
				{
					return (T)System.Convert.ChangeType((double)_json, typeof(T));
				}
				else if(_json.IsInt)
				{
					return (T)System.Convert.ChangeType((int)_json, typeof(T));
				}
			}
		}
		

		return default(T);
	}

	public int getCount()
	{
		// A scalar counts as 1.
		if(m_data.IsArray || m_data.IsObject)
			return m_data.Count;
		else
			return 1;
	}


//-private
	JsonData tryGet(object __key)
	{
		JsonData _json = null;
		// Any exception from the indexer is caught and kept in m_nextException, and null is
		// returned.
		try
		{
			if(__key is string)
			{
				_json = m_data[(string)__key];
			}
			else if(__key is int)
			{
				_json = m_data[(int)__key];
			}
		}
		catch (System.Exception _e)
		{
			m_nextException = _e;
		}

		return _json;
	}

	DecodeJson(JsonData __data)
	{
		m_data = __data;
	}
}
