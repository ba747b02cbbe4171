/*
 * Declares plain enumerations plus one bit-flag set, eModelFlags, whose power-of-two members
 * combine with bitwise OR.
 */
using System;


namespace peldaBex
{
	public enum eDbStatus
	{
		None,
		Error,
		Ok
	}

	public enum eMainMenuType
	{
		All,
		Parent,
		Children
	}

	public enum eAddTestErrors
	{
		None,
		NoWorklist,
		DuplicateTest
	}

	public enum BillItemType
	{
		Test,
		Panel
	}

	public enum eEquateType
	{
		Test,
		Result
	}


	public enum ePhysicianDtoType
	{
		None,
		Physiciandto,
		PhysicianSelectdto
	}

	public enum ePatientRead
	{
		None,
		Mrn,
		Visit,
		SampleId,
		SampleAccno,
		VisitPlacer,
		SamplePlacer,
		FinalReport,
		IntrimReport
	}

	[Flags]
	public enum eModelFlags
	{
		None = 0,
		Patient = 1,
		Samples = 2,
		Orders = 4,
		Results = 8,
		Cups = 16,
		SoList = 32,
		OoList = 64,
		Visit = 128,
		Medications = 256,
		Panels = 512,
		Icd = 1024,
		Containers = 2048,
		/// <summary>
		/// 65535 sets all low sixteen bits, so it includes every flag above (the highest being
		/// 2048) and four unnamed bits.
		/// </summary>
		All = 65535
	}
}
