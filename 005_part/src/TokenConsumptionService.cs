/*
 * Reports token use to the licence analytics manager and reads quotas back from it, reaching that
 * manager only through reflection. GetAnalyticsManagerInstance finds the loaded licence assembly,
 * reads a static, non-public collection of managers from it, and takes its first value.
 * TrackTokenConsumption and InspectTokenConsumption call the manager's TrackConsumption or
 * InspectConsumption on that value and copy the status, maximum and current values into ref
 * parameters. The two public methods wrap a successful call in ConsumptionResult and return null
 * on failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WelvidexAiAssistantManagerNet;

/// <summary>
/// Records and inspects the assistant's token consumption with the licence analytics manager. The managed
/// token functions of Module1 stand here: the runtime does not load Module1 itself (its unmanaged externs),
/// and the native wrappers in Module1 call these. A call that the analytics manager does not answer gives null.
/// </summary>
public class TokenConsumptionService
{
	/// <summary>
	/// For example, status 200 with maximum 1,000 and current 1,000 gives a result whose HasQuota
	/// and IsAllowed are both false.
	/// </summary>
	public ConsumptionResult InspectQuota(string featureName, string consumptionType)
	{
		int statusCode = 0;
		double maximum = 0.0;
		double current = 0.0;
		if (!InspectTokenConsumption(featureName, consumptionType, ref statusCode, ref maximum, ref current))
		{
			return null;
		}
		return new ConsumptionResult(maximum, current, statusCode);
	}

	/// <summary>
	/// The long counts are converted implicitly to double when they are passed to
	/// TrackTokenConsumption.
	/// </summary>
	public ConsumptionResult TokenConsumption(string featureName, long inputTokens, long outputTokens, long cachedTokens)
	{
		int statusCode = 0;
		double maximum = 0.0;
		double current = 0.0;
		if (!TrackTokenConsumption(featureName, inputTokens, outputTokens, cachedTokens, ref statusCode, ref maximum, ref current))
		{
			return null;
		}
		return new ConsumptionResult(maximum, current, statusCode);
	}

	internal static global::System.Reflection.Assembly FindWelvidexInfo2Assembly()
	{
		global::System.Reflection.Assembly[] currentDomainAssemblies = global::System.AppDomain.CurrentDomain.GetAssemblies();
		for (int i = 0; i < currentDomainAssemblies.Length; i++)
		{
			global::System.Reflection.Assembly assembly = currentDomainAssemblies[i];
			// This is a substring match on the simple assembly name, so any loaded assembly whose
			// name contains "WelvidexInfo2" qualifies. The first match in the domain's load order
			// wins.
			if (assembly.GetName().Name.Contains("WelvidexInfo2"))
			{
				return assembly;
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same substring match and load-order rule as the method above, and it is the lookup
	/// GetAnalyticsManagerInstance relies on.
	/// </summary>
	internal static global::System.Reflection.Assembly FindLicenseAssembly()
	{
		global::System.Reflection.Assembly[] currentDomainAssemblies = global::System.AppDomain.CurrentDomain.GetAssemblies();
		for (int i = 0; i < currentDomainAssemblies.Length; i++)
		{
			global::System.Reflection.Assembly assembly = currentDomainAssemblies[i];
			if (assembly.GetName().Name.Contains("WelvidexInfo2"))
			{
				return assembly;
			}
		}
		return null;
	}

	/// <summary>
	/// Each missing link in the chain gives null. Every link except a missing Values property also
	/// writes a Debug.WriteLine message, which is only emitted in builds where DEBUG is defined.
	/// </summary>
	internal static object GetAnalyticsManagerInstance()
	{
		global::System.Reflection.Assembly assembly = FindLicenseAssembly();
		if (assembly == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: License assembly not found.");
			return null;
		}
		global::System.Type type = assembly.GetType("Welvidex.Protection.Managed.WelvidexAnalyticsManagerCs");
		if (type == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: WelvidexAnalyticsManagerCs type not found.");
			return null;
		}
		global::System.Reflection.FieldInfo field = type.GetField("s_dicManagers", global::System.Reflection.BindingFlags.Static | global::System.Reflection.BindingFlags.NonPublic);
		if (field == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: s_dicManagers field not found.");
			return null;
		}
		object value = field.GetValue(null);
		if (value == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: s_dicManagers is null.");
			return null;
		}
		// Values is looked up by name, so any collection type that has such a property works here.
		global::System.Reflection.PropertyInfo property = value.GetType().GetProperty("Values");
		if (property == null)
		{
			return null;
		}
		// The loop returns on its first element, so which manager is used depends on the
		// collection's enumeration order. An empty collection falls through to the message below.
		foreach (object item in (global::System.Collections.IEnumerable)property.GetValue(value))
		{
			return item;
		}
		Debug.WriteLine("TokenConsumptionTracker: No analytics manager instances found.");
		return null;
	}

	/// <summary>
	/// MarshalAs U1 returns the bool as a single byte to native callers.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool TrackTokenConsumption(string featureName, double inputTokens, double outputTokens, double cacheTokens, ref int statusCode, ref double maximum, ref double current)
	{
		// Resetting the outputs first means every false return leaves zeros in them.
		statusCode = 0;
		maximum = 0.0;
		current = 0.0;
		object analyticsManager = GetAnalyticsManagerInstance();
		if (analyticsManager == null)
		{
			return false;
		}
		System.Type managerType = analyticsManager.GetType();
		Dictionary<string, double> consumptions = new Dictionary<string, double>
		{
			{ "input_token", inputTokens },
			{ "output_token", outputTokens },
			{ "cache_token", cacheTokens },
		};
		// GetMethod with these types matches only an overload taking (string, Dictionary<string,
		// double>, ref int), and any other signature gives null.
		System.Type[] trackTypes = new System.Type[3]
		{
			typeof(string),
			typeof(Dictionary<string, double>),
			typeof(int).MakeByRefType()
		};
		System.Reflection.MethodInfo mi = managerType.GetMethod("TrackConsumption", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, trackTypes, null);
		if (mi == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: TrackConsumption method not found.");
			return false;
		}
		object[] @params = new object[3]
		{
			featureName,
			consumptions,
			0
		};
		// Reflection writes the ref argument back into the array, so the status is read from slot
		// 2 after the call. An exception from TrackConsumption is not caught here.
		object result = mi.Invoke(analyticsManager, @params);
		statusCode = (int)@params[2];
		if (result == null)
		{
			return false;
		}
		// The quota is first read through the result's indexer with the key "ai_tokens". If that
		// throws, including when there is no indexer, the method moves on to the enumeration
		// below.
		System.Reflection.PropertyInfo resultIndexer = result.GetType().GetProperty("Item");
		try
		{
			object quotaResult = resultIndexer.GetValue(result, new object[1] { "ai_tokens" });
			if (quotaResult != null)
			{
				System.Type quotaType = quotaResult.GetType();
				System.Reflection.FieldInfo maxField = quotaType.GetField("Maximum");
				System.Reflection.FieldInfo currentField = quotaType.GetField("Current");
				if (maxField != null && currentField != null)
				{
					// Unboxing with (double) works only when the fields hold double values.
					maximum = (double)maxField.GetValue(quotaResult);
					current = (double)currentField.GetValue(quotaResult);
					return true;
				}
			}
		}
		catch (System.Collections.Generic.KeyNotFoundException)
		{
		}
		catch (Exception ex2)
		{
			string message = ex2.Message;
			Debug.WriteLine("TokenConsumptionTracker: Error reading result - " + message);
		}
		// Fallback: the result is enumerated as key/value pairs, and the entry whose Key is
		// "ai_tokens" supplies the quota fields.
		foreach (object entry in (global::System.Collections.IEnumerable)result)
		{
			System.Type entryType = entry.GetType();
			System.Reflection.PropertyInfo keyProp = entryType.GetProperty("Key");
			System.Reflection.PropertyInfo valueProp = entryType.GetProperty("Value");
			if ((string)keyProp.GetValue(entry) == "ai_tokens")
			{
				object quotaResult2 = valueProp.GetValue(entry);
				System.Type quotaType2 = quotaResult2.GetType();
				System.Reflection.FieldInfo maxField2 = quotaType2.GetField("Maximum");
				System.Reflection.FieldInfo currentField2 = quotaType2.GetField("Current");
				if (maxField2 != null && currentField2 != null)
				{
					maximum = (double)maxField2.GetValue(quotaResult2);
					current = (double)currentField2.GetValue(quotaResult2);
					return true;
				}
			}
		}
		// Without an ai_tokens quota, success depends only on the status. For example, status 204
		// returns true with maximum and current at 0, so ConsumptionResult sees 0 < 0 as false and
		// does not allow tokens.
		return statusCode >= 200 && statusCode < 300;
	}

	/// <summary>
	/// The answer of InspectConsumption is read directly for Maximum and Current, with no keyed
	/// lookup.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool InspectTokenConsumption(string featureName, string consumptionType, ref int statusCode, ref double maximum, ref double current)
	{
		statusCode = 0;
		maximum = 0.0;
		current = 0.0;
		object analyticsManager = GetAnalyticsManagerInstance();
		if (analyticsManager == null)
		{
			return false;
		}
		System.Type managerType = analyticsManager.GetType();
		System.Type[] inspectTypes = new System.Type[3]
		{
			typeof(string),
			typeof(string),
			typeof(int).MakeByRefType()
		};
		System.Reflection.MethodInfo mi = managerType.GetMethod("InspectConsumption", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, inspectTypes, null);
		if (mi == null)
		{
			Debug.WriteLine("TokenConsumptionTracker: InspectConsumption method not found.");
			return false;
		}
		object[] @params = new object[3]
		{
			featureName,
			consumptionType,
			0
		};
		object result = mi.Invoke(analyticsManager, @params);
		// The status is taken from the array after the call, just as in TrackTokenConsumption.
		statusCode = (int)@params[2];
		if (result == null)
		{
			return false;
		}
		System.Type resultType = result.GetType();
		System.Reflection.FieldInfo maxField = resultType.GetField("Maximum");
		System.Reflection.FieldInfo currentField = resultType.GetField("Current");
		if (maxField != null && currentField != null)
		{
			maximum = (double)maxField.GetValue(result);
			current = (double)currentField.GetValue(result);
			return true;
		}
		// Without both fields the call reports failure even when a status was set, so InspectQuota
		// returns null.
		return false;
	}
}
