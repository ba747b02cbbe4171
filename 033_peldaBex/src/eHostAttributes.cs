/*
 * Defines integer flags that are each a distinct power of two, from 1 up to 0x40000000, so any set
 * of them can be combined into one int with bitwise OR and tested with AND.
 */
namespace peldaBex
{
	public class eHostAttributes
	{
		/// <summary>
		/// Because every value is its own bit, eOverWriteName | eLogMismatch gives 5, and (mask
		/// &amp; eLogMismatch) != 0 then tests for the second flag.
		/// </summary>
		public const int eOverWriteName = 1;
		public const int eOverWriteDob = 2;
		public const int eLogMismatch = 4;
		public const int eMatchDOB = 8;
		public const int eLogTestCode = 16;
		public const int eAddICD = 32;
		public const int eAddDoctor = 64;
		public const int eCollected = 128;
		public const int eLabelAlways = 256;
		public const int eLabelCollected = 512;
		public const int eUseHostAccession = 1024;
		public const int eORCNone = 2048;
		public const int eORCOne = 4096;
		public const int eORCAll = 8192;
		public const int eSendPanels = 16384;
		public const int eSendPanelTests = 32768;
		public const int eCollectedAlways = 65536;
		public const int eCollectedNever = 131072;
		public const int eUseZPS = 262144;
		public const int eUseOBX15 = 524288;
		public const int eNoFacility = 1048576;
		public const int eControlIdUseGuid = 2097152;
		public const int eUseZEF = 4194304;
		public const int eNoLimitZEF = 8388608;
		public const int eUseInsInfo = 16777216;
		public const int eCollateOnFiller = 33554432;
		/// <summary>
		/// The doubling continues in hex from here: 0x04000000 is 67108864, twice 33554432.
		/// </summary>
		public const int eQualitative = 0x04000000;
		public const int eQuantative = 0x08000000;
		public const int eDG1WithPV1 = 0x10000000;
		public const int eVisitPV7Required = 0x20000000;
		/// <summary>
		/// This is bit 30, the highest positive bit of an int, so one more doubling would reach the
		/// sign bit.
		/// </summary>
		public const int eUseLocationCode = 0x40000000;
	}
}
