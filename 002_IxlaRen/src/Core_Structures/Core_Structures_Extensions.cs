/*
 * Declares identity, change-set, change-tracked lookup, resource and compact-serialization
 * contracts, plus punctuation and spacing enums. The lookup interface takes a caller-supplied
 * lookup function that runs on a segment. Its hit types must carry correctable positions. The
 * highlight variant also needs hits that act as highlight sources.
 */
using System;
using System.IO;
using System.Collections.Generic;
using IxlaRen.AutoTranslators;

namespace IxlaRen.Core_Structures
{
	#region Interfaces
	public interface IIdentifiable
	{
		Guid Guid { get; }
	}
	
	public interface IIdentifiableWithDescription: IIdentifiable
	{
		string GetShortDescription();
	}
	
	/// <summary>
	/// Because it extends IDataWithTimestamp, every change-set holder also exposes a settable
	/// Timestamp and read-only Data.
	/// </summary>
	public interface ISupportChangeSet: IDataWithTimestamp
	{
		Object ChangeSet { get; }
		bool DataIsOnServerSide { get; set; }
	}
	
	public interface IChangeTrackedLookupExecuter
	{
		/// <summary>
		/// The caller supplies the lookup as a function from Segment to hits. The
		/// IPositionTransformableHit constraint means each returned hit offers
		/// CorrectPositionRelatedData for position adjustment.
		/// </summary>
		HitType[] Lookup<HitType>(Segment lookupSegment, Func<Segment, ICollection<HitType>> lookupOnFinalView,
									bool performOnOriginalView) 
			where HitType: IPositionTransformableHit;

		/// <summary>
		/// Hits must also be IHighlightSource, and highlights is passed by ref so the method can
		/// add to or replace the caller's list.
		/// </summary>
		HitType[] LookupAndCreateHighlights<HitType>(Segment lookupSegment, Func<Segment, ICollection<HitType>> lookupOnFinalView,
													bool performOnOriginalView, ref System.Collections.Generic.List<Highlight> highlights)
			where HitType: IPositionTransformableHit, IHighlightSource;
	}
	#endregion
	
	#region Auxiliary classes

	public enum PunctuationMarkTypes
	{
		LeftQuote, LeftBracket, RightQuote, RightBracket, NeutralQuote, Separator, Period, Dash, Hyphen, Ellipsis
	}

	public enum SpaceUsage
	{
		NoSpaceAllowed, RequiredNormal, NoRestriction, RequiredNonBreaking
	}
	#endregion
	
	
	#region Resources and serialization

	public interface IResourceInfo
	{
		Guid Guid { get;}
		bool IsReadonly { get; }
		string Path { get;  }
		IResourceInfo Clone();
		bool IsValid();
	}
	
	
	public interface IResourceRef
	{
		Guid Guid { get; }
		string Url { get;  }
	}


	public interface ICompactSerializable
	{
		void CompactSave(ByteBuffer oStream);
	}
	
	
	/// <summary>
	/// T is restricted to ICompactSerializable types, so the placeholder from GetDummy can itself
	/// be saved with CompactSave.
	/// </summary>
	public interface IDummyCompactSerializableInArray<T>
    	where T:ICompactSerializable
	{
		T GetDummy();
	}




	public interface ICharBasedCollection
	{
    	int Length {get;}
    	char this[int ix] {get;}
    	/// <summary>
    	/// Besides the char, the call receives a source collection and an index into it.
    	/// </summary>
    	void Append(char c, ICharBasedCollection sourceColl, int sourceIX);
    }


	#endregion
}
