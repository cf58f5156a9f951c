/*
 * Declares contracts for timestamped data, highlight sources and text-pair providers, plus enums
 * for language mode, operation state and resource handling.
 */
using System;
using System.Windows.Forms;

using IxlaRen;




namespace IxlaRen.AutoTranslators
{
	public interface IDataWithTimestamp
	{
		/// <summary>
		/// Timestamp can be set, but Data is read-only through this interface.
		/// </summary>
		DateTime Timestamp {get; set;}
		object Data {get;}
	}

	public interface IHighlightSource
	{
		string GetTooltip();
		/// <summary>
		/// Links a highlight back to an object that exposes two segments and a description.
		/// </summary>
		ITextPairProvider GetCreatorObject();
	}

	public interface ITextPairProvider
	{
		Segment GetText1 {get;}
		Segment GetText2 {get;}
		string Description {get;}
	}

	public enum LanguageMode
	{
		None,
		Language,
		LanguagePair
	}

	public enum OperationState
	{
		Ready,
		Working,
		Error,
		Untrained
	}

	public enum ResourceAssociationMultiplicity
	{
		NotApplicable,
		Single,
		Multiple,
		MultipleWithPrimary
	}

	public enum ResourceAssociationType
	{
		None,
		One,
		PerLanguageOrOtherObject
	}

	public enum ResourceSharingMode
	{
		Atomic,
		Incremental,
		Custom
	}

	public enum ResourceType
	{
		Local,
		Remote,
		Offline,
		Plugin,
		LanguageTerminal
	}
}
