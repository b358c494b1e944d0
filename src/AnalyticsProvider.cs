/*
 * Sends gameplay events to both Unity Analytics and Fabric Answers, and reports failures as
 * Crashlytics custom exceptions. The params-based methods turn alternating key/value arguments
 * into a dictionary with CreateParamsDict, then hand it to the matching WithArgs method. Those
 * methods log to Answers first, add their own fields, and then send the Unity event, whose result
 * goes through HandleResult. UniqueEvent uses a PlayerPrefs flag so that each name and id pair is
 * sent only once per device.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Analytics;
using Fabric.Answers;
using Fabric.Crashlytics;

public class AnalyticsProvider
{
	public enum ResourceFlowType
	{
		Source = 1,
		Sink
	}

	public static readonly string ksPlayerPrefsPrefix = "analytics.";

	private static Dictionary<string, object> CreateParamsDict ( object[] parameters )
	{
		Dictionary<string, object> dict = null; 
		if ( parameters != null && parameters.Length > 0 )
		{
			dict = new Dictionary<string, object>();
			// Arguments are read in key/value pairs, so ("mode", "hard", "lives", null, "extra")
			// yields only mode=hard. The null value drops its pair, and the unpaired trailing key
			// is skipped. Empty or null input returns null, so the event is sent without
			// parameters.
			for ( int i = 1; i < parameters.Length; i += 2 )
			{
				if ( parameters[ i - 1 ] != null && parameters[ i ] != null )
				{
					string key = parameters[ i - 1 ].ToString();
					dict[ key ] = parameters[ i ];
				}
			}
		}

		return dict;
	}
	
	public static void LogGameStart ( string level, params object[] parameters )
	{
		try
		{
			Dictionary<string, object> dict = CreateParamsDict( parameters );
			LogGameStartWithArgs( level, dict );
		}
		catch ( Exception e )
		{
			Crashlytics.RecordCustomException( "LogGameStart", e.Message, e.StackTrace );
		}
	}

	public static void LogGameStartWithArgs ( string level, Dictionary<string, object> args = null )
	{
		try
		{
			// Answers receives the dictionary before "level" is added. A dictionary passed in by
			// the caller is then modified in place.
			Answers.LogLevelStart( level,args );

			if ( args == null )
			{
				args = new Dictionary<string, object>();
			}
			args[ "level" ] = level;
			AnalyticsResult result = Analytics.CustomEvent( "game.start",  args );
			HandleResult( result );
		}
		catch ( Exception e )
		{
			Crashlytics.RecordCustomException( "LogGameStart", e.Message, e.StackTrace );
		}
	}
	
	public static void LogGameEnd ( string level, double score, bool success, params object[] parameters )
	{
		try
		{
			Dictionary<string, object> dict = CreateParamsDict( parameters );
			LogGameEndWithArgs( level, score, success, dict );
		}
		catch ( Exception e )
		{
			Crashlytics.RecordCustomException( "LogGameEnd", e.Message, e.StackTrace );
		}
	}

	public static void LogGameEndWithArgs ( string level, double score, bool success, Dictionary<string, object> args = null )
	{
		try
		{
			// As in the start event, Answers sees the arguments before "level" and "success" are
			// written into the same dictionary.
			Answers.LogLevelEnd( level, score, success, args );

			if ( args == null )
			{
				args = new Dictionary<string, object>();
			}
			args["level"] = level;
			args["success"] = success;
			AnalyticsResult result = Analytics.CustomEvent( "game.end",  args );
			HandleResult( result );
		}
		catch ( Exception e )
		{
			Crashlytics.RecordCustomException( "LogGameEnd", e.Message, e.StackTrace );
		}
	}
	
	public static void CustomEvent ( string eventId, params object[] parameters )
	{
		Dictionary<string, object> dict = CreateParamsDict( parameters );
		CustomEventWithArguments( eventId,dict );
	}

	public static void UniqueEvent ( string eventName, string id )
	{
		// For example, eventName "tutorial" and id "step1" give the key
		// "analytics.tutorial:step1".
		string playerPrefsKey = ksPlayerPrefsPrefix + eventName+ ":" + id;
		if ( PlayerPrefs.HasKey ( playerPrefsKey ) )
		{
			return;
		}

		CustomEvent ( eventName, "id", id );

		// The flag is set whatever result the send produced, so a failed event is not retried.
		PlayerPrefs.SetInt( playerPrefsKey, 1 );
	}

	public static void CustomEventWithArguments ( string eventId, Dictionary<string, object> args = null )
	{
		try
		{
			AnalyticsResult result;
			if ( args != null )
			{
				result = Analytics.CustomEvent( eventId, args );
			}
			else
			{
				result =Analytics.CustomEvent( eventId );
			}
			HandleResult( result );
			Answers.LogCustom( eventId, args );
		}
		catch ( Exception e )
		{
			Crashlytics.RecordCustomException( "CustomEventWithArguments", e.Message, e.StackTrace );
		}
	}

	static void HandleResult( AnalyticsResult result )
	{
		// Uninitialised and unsupported-platform results are treated as expected. Any other non-Ok
		// result is recorded with the current stack trace.
		if ( result != AnalyticsResult.Ok && result != AnalyticsResult.NotInitialized && result != AnalyticsResult.UnsupportedPlatform )
		{
			Crashlytics.RecordCustomException( "AnalyticsResult", result.ToString(),new System.Diagnostics.StackTrace());
		}
	}
}
