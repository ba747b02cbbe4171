using System;
using System.Collections.Generic;
using System.Data;
using MySqlClient;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// A patient read for editing (Dto) and the results of a patient search (lFpDvo).
    /// </summary>
    public class PatientModel
    {
        public PatientDto Dto { get; set; }
        public List<FindByPatientDvo> lFpDvo { get; set; } = new List<FindByPatientDvo>();

        public static DataBaseStatus Status = new DataBaseStatus();

        /// <summary>
        /// Reads the patient found by key_ (an mrn, visit id, sample id, accession number or
        /// placer number, as read_ says) with the visits and samples the flags ask for, through the
        /// same joins as SampleModel.Read. A key that matches nothing gives a new PatientDto
        /// (status New); an error gives one too, with the error in Status.
        /// </summary>
        public static PatientDto Read(object key_, ePatientRead read_, eModelFlags flags_ = eModelFlags.All)
        {
            try
            {
                Status = new DataBaseStatus();

                using (MySqlClientProxy dbSQL = new MySqlClientProxy())
                {
                    string sWhere;
                    switch (read_)
                    {
                        case ePatientRead.Mrn: sWhere = "pt.pt_mrn"; break;
                        case ePatientRead.Visit: sWhere = "vs.v_id"; break;
                        case ePatientRead.SampleId: sWhere = "s.s_id"; break;
                        case ePatientRead.SampleAccno: sWhere = "s.s_accno"; break;
                        case ePatientRead.VisitPlacer: sWhere = "vs.v_placerVisit"; break;
                        case ePatientRead.SamplePlacer: sWhere = "s.s_placersample"; break;
                        default: throw new Exception("Cannot read a patient by " + read_);
                    }

                    // A patient read by one of its samples or visits comes with that sample or
                    // visit only; read by mrn it comes with all of them.
                    string sQuery =
                        $@"Select *
                            From patient pt
                            Left Join visit vs on vs.v_ptmrn = pt.pt_mrn
                            Left Join visitins vi on vi.vins_vid = vs.v_id
                            Left Join samples s on s.s_visit = vs.v_id
                            Left Join soutlist so on so.so_sid = s.s_id
                            Left Join orders o On o.o_sid = s.s_id
                            LEFT JOIN ooutlist oo ON oo.oo_oid = o.o_id
                            Left Join container c on c.cont_sid = s.s_id
                            Left Join xtsrs xts on xts.x_ts = o.o_testid
                            Left Join results rsl on rsl.r_rsid = xts.x_rs AND rsl.r_sid = s.s_id
                            LEFT JOIN xsamptodoc xs ON xs.x_sid = s.s_id
                            Where {sWhere} = {dbSQL.SetAndAdd("@Key", key_, dbSQL)}
                            Order By vs.v_id,s.s_accno,o.o_testid,rsl.r_rsid";

                    DataTable dt = dbSQL.DtQuery(sQuery);
                    if (dt.Rows.Count == 0)
                        return new PatientDto { status = eStatus.New };

                    PatientModel model = new PatientModel();
                    model.Dto = model.Init(dt.Rows[0]);
                    if (flags_.HasFlag(eModelFlags.Visit))
                        model.Dto.Visits.AddRange(VisitModel.Initialize(dt, flags_));
                    return model.Dto;
                }
            }
            catch (Exception Exc)
            {
                QSEnv.xLog.logEvnt(xLogger.ErrorType.Database, "PatientModel-Read", Exc.Message);
                Status.Status = eDbStatus.Error;
                Status.Message = "PatientModel-Read, " + Exc.Message;
                return new PatientDto { status = eStatus.New };
            }
        }
    }
}
