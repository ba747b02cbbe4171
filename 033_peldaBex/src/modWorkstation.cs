/*
 * Carries workstation data as plain objects. A WorkstationDto holds the workstation's settings,
 * its linked instrument and two lists, one of WorkstationTestsDto and one of
 * WorkstationResultsDto, and each test holds its own result list. Tests and results start with
 * Status New from their constructors, while a workstation's Status is left at the enum default.
 */
using System;
using System.Collections.Generic;
using xEngine.Framework;
using peldaBex;

namespace peldaBex {
    public class WorkstationDto {
        public int? Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? InstrumentId { get; set; }
        public WorkstationDownloadType DownloadType { get; set; }
        public WorkstationStatus WsStatus { get; set; }
        public int? WsFacility { get; set; }
        public bool Download { get; set; }
        public int? SampleType { get; set; }
        public WorkstationRefBy ReferenceBy { get; set; }
        public string Facility { get; set; }
        public DateTime lastmodified { get; set; }
        public InstrumentDto Instrument { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without checking.
        /// </summary>
        public List<WorkstationTestsDto> testlist = new List<WorkstationTestsDto>();
        public List<WorkstationResultsDto> resultList = new List<WorkstationResultsDto>();
        public eStatus Status { get; set; }
        public string faclility { get; set; } = string.Empty;
    }

    public class WorkstationTestsDto {
        public int? WsToTestId { get; set; }
        public int? WsId { get; set; }
        public int TestId { get; set; }
        public eStatus Status { get; set; }
        public string TestCode { get; set; }
        public string TestName { get; set; }
        /// <summary>
        /// Each test gets its own empty result list, separate from the workstation-level
        /// resultList.
        /// </summary>
        public List<WorkstationResultsDto> ResultList = new List<WorkstationResultsDto>();
        public WorkstationTestsDto()
        {
            Status = eStatus.New;
        }
    }

    public class WorkstationResultsDto {
        public int? Id { get; set; }
        public int? WsId { get; set; }
        public int? ResultId { get; set; }
        public eStatus Status { get; set; }
        public string ResultCode { get; set; }
        public string ResultName { get; set; }
        public WorkstationResultsDto()
        {
            Status = eStatus.New;
        }
    }

}
