/*
 * Builds label printer command text from a small script language and sends it to a label printer,
 * either directly or through an outbound message queue. returnLabel strips remarks from each
 * script line and cuts it into pieces. It passes each piece that is not double-quoted to an
 * expression evaluator whose custom functions (xLabel for real sample data, xLabelValidation for
 * placeholder values) return text, a barcode command or a marker for settings. Each result becomes
 * a printer field placed at a running vertical offset. The print entry points first load the
 * container, its tests, the instrument and the script into shared fields, and then call
 * printLabel, which renders the script with those fields and delivers it. Rendering changes state
 * that later renders read, such as fonts, home position and barcode width.
 */
using Evaluant.Calculator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// All render state lives in instance fields, so each call to returnLabel, and each function
    /// the evaluator calls back, reads and changes state that the next label on the same instance
    /// also sees.
    /// </summary>
    public class LabelHelper
    {
        /// <summary>
        /// Test codes for the container being printed. TestList reads them, and each print path
        /// refills the list before it prints.
        /// </summary>
        List<String> ftestlist { get; set; }
        public string labelModel { get; set; }
        public LABLESCRIPT fthisScript { get; set; }
        public List<LABLESCRIPT> fLabelList { get; set; }
        /// <summary>
        /// Container being printed. Tube reads its cs_code, and Container reads its cup_id, cup_seq
        /// or cup_trayCup.
        /// </summary>
        ContainerLabels fcurrentContainer;
        GlobalData globalData = GlobalData.Instance;
        xLogger logger = xLogger.Instance;
        public Patient fThisPatient { get; set; }
        public Visit fThisVisit { get; set; }
        public Sample fThisSample { get; set; }
        public Cup fthsisCup { get; set; }
        public Instrument fthisInstrument { get; set; }

        /// <summary>
        /// Validate makes validateLabel use xLabelValidation, which returns fixed placeholder
        /// values. Any other state uses xLabel, which reads the patient, sample and container
        /// fields.
        /// </summary>
        public enum LabelState { None, Print, Validate }
        LabelState labelstate { get; set; }
        /// <summary>
        /// Dots per inch used by SetFontSize to turn the script's size into the dot height passed
        /// to the font command.
        /// </summary>
        Int32 resolution = 200;
        /// <summary>
        /// Set by SetHome and emitted as a label home command after the start-of-label command, but
        /// only when either value is nonzero. initLabel does not reset these, so a home set by one
        /// script stays in effect for later labels on the same instance.
        /// </summary>
        Int32 labelHomex;
        Int32 labelHomey;
        /// <summary>
        /// Set by SetBarCodeWidth. The next BarCode call uses it once and sets it back to 0. At 0,
        /// BarCode uses a module width of 2.
        /// </summary>
        Int32 barcodeWidth;
        /// <summary>
        /// Field origin and font command strings from the most recent initLine call.
        /// </summary>
        String F0;
        String A0;
        /// <summary>
        /// Vertical dot position of the next text field. initLine advances it by fontSize, and
        /// initLabel puts it back to 5 at the start of each label.
        /// </summary>
        Int32 runningVerticalDots = 5;
        Int32 barcodeHight = 50;
        Int32 fontSize = 22;


        Int32 testListCount;
        /// <summary>
        /// One container to label. num is the number of copies printed. cup_seq and cup_trayCup are
        /// what Container prints for Sequence and TrayCup instruments.
        /// </summary>
        class ContainerLabels
        {
            public String cont_id;
            public String cup_id;
            public String cup_seq;
            public String cup_trayCup;
            public Int32 cup_idx;
            public Int32 cup_instrument;
            public String cs_code;
            public String w_name;
            public Int32 num;
            public Boolean done;
        }
        /// <summary>
        /// The state fixed here decides, for the life of the instance, whether scripts render real
        /// data or placeholders.
        /// </summary>
        public LabelHelper(LabelState state)
        {
            labelstate = state;
        }
        /// <summary>
        /// Called at the start of each returnLabel so that every label starts at the top with the
        /// default font and barcode height. The home position and barcode width are left as they
        /// are.
        /// </summary>
        public void initLabel()
        {
            runningVerticalDots = 5;
            barcodeHight = 50;
            fontSize = 22;
        }
        /// <summary>
        /// initLine returns Label or string to enable printing. If there are labels that need Barcode type operation
        /// ^B3N,N,{0},Y which is fontsize operation ^A0,fontSize,fontSize that needs to exit before the Barcode
        /// is written. This is why we need to break the labels by type.
        /// </summary>
        /// <returns></returns>
        public string initLine()
        {
            // Example: with runningVerticalDots 5 and fontSize 22, this returns
            // "^FO10,5^A0,22,22^FD" and moves the position to 27, so the next line's field starts
            // 22 dots lower.
            F0 = string.Format("^FO10,{0}", runningVerticalDots);
            A0 = string.Format("^A0,{0},{0}", fontSize);
            runningVerticalDots += fontSize;
            return string.Format("{0}{1}^FD", F0, A0);
        }

        /// <summary>
        /// Starts a field at the current vertical position. Unlike initLine, it does not advance
        /// runningVerticalDots and sets no font.
        /// </summary>
        public String initBarcodeLine()
        {
            return string.Format("^FO10,{0}", runningVerticalDots);
        }
        /// <summary>
        /// Appends item to the open field text. The caller decides when a new field has to be
        /// opened first.
        /// </summary>
        public String addLabelItem(String line, String item)
        {
            return string.Format("{0}{1}", line, item);
        }
        /// <summary>
        /// Closes a field with the field separator. Every field that returnLabel opens goes through
        /// this before it is stored.
        /// </summary>
        public String endLine(String line)
        {
            return string.Format("{0}^FS", line);
        }
        /// <summary>
        /// Returns the complete label text for one script, or null with args.ErrorTxt set to the
        /// first failure: an unclosed single quote, a piece with no closing parenthesis, or an
        /// evaluator error. On success args.ErrorTxt is null. modelPrinter is only stored in
        /// labelModel.
        /// </summary>
        private string returnLabel(string evalText, string modelPrinter, out vFunctionArgs args)
        {
            string evalText_ = evalText;

            int beginidx = 0;
            int endidx = 0;
            // Only the two-character sequence tab followed by carriage return is removed. Lone
            // tabs and carriage returns stay and are later trimmed from line ends.
            evalText_ = evalText_.Replace("\t\r", "");
            List<String> ScrubbedScript = new List<String>();
            String line;
            String LabelString = String.Empty;
            // Collection of evaluation strings broken by delimiters
            List<String> evalbroken = new List<String>();
            List<String> evalstringList = new List<String>();
            args = new vFunctionArgs();
            // The script that has been passed to us may tabs, blank lines, long
            // lines multiple commands per line and trailing remarks like the
            // following.
            //
            /* Begin Barcode
             * SetHome(0,170)                                 Down And Over Home Position
             * SetBarCodeWidth(4)
             * Out("06H")
             * Out("1BH")
             * Out("09H")
             * Out("0AH")
             * Out("1FH")
             * Out("75H")
             * 
             * ^^BCN100,YN	Out("11HBarCode")
             *
             * Code Container(11,RJZF)
             * Out("1AH")                                    Escape Prior Out text and rest to Font Size 22
             * Out("0AH
             *                                               //	END OF BARCODE DATA
             * 
             * SetFontSize(22)                                // Identifier information to Follow
             * 
             * "LN=" PatName(10,PLNFI)[LABNO2(10,RJSF)]   */



            evalstringList.AddRange(evalText_.Split('\n'));
            Boolean isRemark = false;
            string sLine = string.Empty;
            vFunctionArgs functionArgs = new vFunctionArgs();
            // Resets position, font and barcode height so this label does not start where the
            // previous one ended.
            initLabel();
            labelModel = modelPrinter;
            foreach (string s in evalstringList)
            {
                line = s;
                line = line.Trim();
                beginidx = line.IndexOf("/*");
                endidx = line.IndexOf("*/");
                if (beginidx != -1)
                {
                    if (beginidx == 0 && endidx == -1)
                    {
                        isRemark = true;
                        continue;
                    }
                    else if (endidx == -1) // It's the end of line
                    {
                        line = line.Substring(0, beginidx);
                        isRemark = true;
                    }
                    else
                    {
                        line = String.Format("{0}{1}", line.Substring(0, beginidx), line.Substring(endidx + 2));
                        if (line.Length == 0)
                            continue;
                    }
                }
                if (isRemark == true)
                {
                    if (endidx == -1)
                        continue;
                    isRemark = false;
                    line = line.Substring(endidx);
                    if (line == "*/")
                        continue;
                }
                // A // at the start drops the line. Anywhere else it cuts the line there,
                // including inside quotes.
                if ((beginidx = line.IndexOf("//")) != -1)
                {
                    if (beginidx == 0)
                        continue;
                    line = line.Substring(0, beginidx);
                }
                // A blank line still emits an empty field and advances the vertical position by
                // one font height, so blank lines in the script become vertical spacing on the
                // label.
                if (line.Length == 0)
                {
                    sLine = initLine();
                    ScrubbedScript.Add(String.Format("{0}", endLine(sLine)));
                    sLine = String.Empty;
                    continue;
                }

                // We need to identify the relationship between parens to handle legal expressions as test[0](PatName())
                for (Int32 i = 0; i < line.Length - 1; i++)
                {
                    Int32 pardepth;
                    // Example: in "'ab' X" the closing quote is found at offset 2 of the text
                    // after the opening quote, so "|" is inserted at 4, giving "'ab'| X", and the
                    // scan resumes after it.
                    if (line[i] == '\'')
                    {
                        beginidx = i;
                        i++;
                        if (i == line.Length)
                        {
                            args.ErrorTxt = string.Format("You are missing a Closing ': {0}", s);
                            return null;
                        }
                        if ((endidx = line.Substring(i).IndexOf('\'')) == -1)
                        {
                            args.ErrorTxt = string.Format("You are missing a Closing ': {0}", s);
                            return null;
                        }

                        line = line.Insert(endidx + 1 + i, "|");
                        i = endidx + 1 + i;
                    }
                    else if (line[i] != ' ')
                    {
                        // pardepth starts at -1 for a piece beginning with a name, so the first
                        // "(" brings it to 0 and the ")" that closes that call ends the piece.
                        // Nested calls raise and lower the depth in between.
                        pardepth = -1;
                        beginidx = i;
                        if (line[i] == '(')
                        {
                            pardepth = 1;
                        }
                        endidx = -1;
                        for (Int32 P = i + 1; P < line.Length; P++)
                        {
                            if (line[P] == '(')
                                pardepth++;
                            if (line[P] == ')')
                            {
                                if (pardepth != 0)
                                    pardepth--;
                                else
                                {
                                    endidx = P + 1;
                                    break;
                                }
                            }
                        }
                        // No closing parenthesis after the piece means the whole label fails, so a
                        // bare word or a double-quoted text with no call after it on the same line
                        // is rejected.
                        if (endidx == -1)
                        {
                            args.ErrorTxt = string.Format("Unbalanced Parens': {0}", s);
                            return null;
                        }
                        line = line.Insert(endidx, "|");
                        i = endidx;
                    }
                }

                // Text after the last "|" becomes a final piece as well. Empty pieces are skipped
                // below.
                evalbroken.Clear();
                evalbroken.AddRange(line.Split('|'));
                sLine = string.Empty;


                foreach (string e in evalbroken)
                {
                    if (e.Length == 0)
                        continue;
                    // A piece starting with a double quote is copied into the field as it stands,
                    // quotes included, and is not evaluated.
                    if (e[0] == '"')
                    {
                        if (sLine == string.Empty)
                            sLine = initLine();


                        sLine = addLabelItem(sLine, e);

                    }
                    else
                    {
                        // Evaluation uses the handler chosen by labelstate. Any error it reports
                        // aborts the whole label and returns null.
                        functionArgs = validateLabel(e);
                        if (functionArgs.ErrorTxt == null)
                        {

                            // Any result containing a barcode command gets its own field. An open
                            // text field is closed first, and the barcode field is closed at once,
                            // so later text on the same line starts a new field.
                            if (functionArgs.Result.ToString().IndexOf("^B") != -1)
                            {
                                if (sLine != string.Empty) //close out the last
                                    ScrubbedScript.Add(String.Format("{0}", endLine(sLine)));

                                // Example: BarCode('123',BC128) gives
                                // "^FO10,y^BY2,3.0^BCN,50,Y,N,Y^FD123^FS", where y is the current
                                // vertical position.
                                sLine = initBarcodeLine();
                                sLine = addLabelItem(sLine, functionArgs.Result.ToString());
                                ScrubbedScript.Add(String.Format("{0}", endLine(sLine)));
                                sLine = string.Empty;
                                continue;
                            }
                            // The "\x01" marker is returned by SetHome, SetBarCodeWidth and
                            // SetFontSize, which only change state. The piece adds no output, and
                            // the text gathered so far for this line is discarded.
                            if (functionArgs.Result.ToString() == "\x01")
                            {
                                sLine = string.Empty;
                                continue;
                            }

                            // Results of several pieces on one script line are joined into a
                            // single field, opened by the first of them.
                            if (sLine == string.Empty)

                                sLine = initLine();
                            sLine = addLabelItem(sLine, functionArgs.Result.ToString());

                        }
                        else
                        {
                            args.ErrorTxt = functionArgs.ErrorTxt;
                            return null;
                        }
                    }
                }

                // Each script line ends its own field, so two script lines never share one.
                if (sLine != string.Empty) //close out the last
                    ScrubbedScript.Add(String.Format("{0}", endLine(sLine)));
            }
            // The start-of-label command goes first, and a label home command follows it only when
            // SetHome set a nonzero x or y.
            ScrubbedScript.Insert(0, "^XA");
            if (labelHomex != 0 || labelHomey != 0)
            {
                ScrubbedScript.Insert(1, "^LH" + labelHomex.ToString() + "," + labelHomey.ToString());
            }
            // The end-of-label command closes the format. Each part then goes on its own line,
            // joined by Environment.NewLine.
            ScrubbedScript.Add("^XZ");

            string IndividualLabel = string.Empty;
            foreach (string l in ScrubbedScript)
                IndividualLabel = String.Format("{0}{1}{2}", IndividualLabel, l, Environment.NewLine);
            args.ErrorTxt = null;
            return IndividualLabel;
        }

        /// <summary>
        /// Prints every container of fThisSample, because the null list disables the cup filter.
        /// </summary>
        public string printSampleLabels(out List<LabelsToPrint> listOfLabels)
        {
            return printSampleLabels(null, out listOfLabels);
        }
        /// <summary>
        /// Prints the containers of each ordered test, using accession_ as the cup identifier and
        /// the default script. It returns "No label Script available" when there is none, the first
        /// label error, or an empty string. Functions such as PatName and LabNo read fThisPatient
        /// and fThisSample, so the caller must set them before scripts that use those functions.
        /// </summary>
        public String PrintSampleLabels(List<TestsDto> tests_
                                    , String accession_)
        {
            List<LabelsToPrint> listOfLabels = new List<LabelsToPrint>();

            lblScripHelper scriptHelper = new lblScripHelper();
            List<ContainerLabels> containerLabel = new List<ContainerLabels>();
            // The null instrument selects the default script. It is used for every test here.
            fthisScript = scriptHelper.readLableScriptByInst(null);


            if (fthisScript == null)
            {
                return "No label Script available";
            }

            ftestlist = new List<string>();
            foreach (TestsDto ordTest in tests_)
            {
                // Each test is labelled through its primary container separately, so two tests
                // sharing a container give two sets of labels.
                ContainerDto container = ContainerModel.FromId(ordTest.ts_primarycontainer);
                ContainerLabels cLabel = new ContainerLabels();
                cLabel.cont_id = container.Id.ToString();
                cLabel.cs_code = container.Code;
                cLabel.cup_id = accession_;
                cLabel.cup_idx = -1;
                cLabel.cup_instrument = -1;
                cLabel.w_name = String.Empty;
                // num copies of each label are printed, taken from the container's NoOfLabels.
                cLabel.num = container.NoOfLabels.Value;
                cLabel.cup_seq = accession_;
                cLabel.cup_trayCup = accession_;
                ftestlist.Clear();
                ftestlist.Add(ordTest.ts_code);
                fcurrentContainer = cLabel;

                // A new Instrument with reference mode Accession makes Container() print cup_id,
                // which here is the accession.
                fthisInstrument = new Instrument();
                fthisInstrument.inst_referenceby = WorkstationRefBy.Accession;
                String canPrint = string.Empty;
                // The first failing copy stops the whole call and returns its error. Later tests
                // are not printed.
                for (int print = 0; print < cLabel.num; print++)
                {
                    if ((canPrint = printLabel()) != string.Empty)

                        return canPrint;

                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Prints labels for every container of fThisSample, limited to the cups in list when list
        /// is not null. fThisSample must be set before this call. Each container's script and
        /// instrument are added to listOfLabels. The returned text holds the error messages, one a
        /// line, or is empty when all labels succeeded.
        /// </summary>
        public string printSampleLabels(List<Cup> list,out List<LabelsToPrint> listOfLabels)
        {
            listOfLabels = new List<LabelsToPrint>();
            lblScripHelper scriptHelper = new lblScripHelper();
            WorkstationHelper workstationHelper = new WorkstationHelper();
            PatientHelper patientHelper = new PatientHelper();

            ftestlist = new List<string>();
            String canPrint = string.Empty;
            String labelError;
            List<ContainerLabels> containerLabel = new List<ContainerLabels>();
            DataTable result = new DataTable();

            // One row per cup of the sample, ordered by container code, with the container,
            // workstation, instrument and label count joined in.
            String query = string.Format(@"SELECT cup_idx, cup_id, cont_id, w_name, inst_id, dev_name, cs_code, cs_labels 
FROM cups 
LEFT JOIN workstations ON w_id = cup_wid 
LEFT JOIN containerstatic ON cs_id = cup_container
LEFT JOIN container ON cont_sid = cup_sid AND cont_contid = cs_id
LEFT JOIN instruments ON inst_id = cup_instrument
LEFT JOIN devices ON dev_id = inst_devid 
WHERE cup_sid = {0}
ORDER BY cs_code", fThisSample.s_id.Get());

            result = patientHelper.genericDtQuery(query);
            foreach (DataRow cid in result.Rows)
            {
                if (list != null)
                {
                    // When a cup list is given, rows for cups not in it are skipped.
                    Cup ets = list.Find(c => c.cup_idx.Get() == Convert.ToInt32(cid["cup_idx"]));
                    if (ets == null)
                        continue;
                }
                // Only the first row seen for each container is kept, and containers whose label
                // count is null are left out.
                if (containerLabel.Find(c => c.cont_id == cid.ToDbString("cont_id")) == null && cid["cs_labels"] != DBNull.Value)
                {

                    ContainerLabels cLabel = new ContainerLabels();
                    cLabel.cont_id = cid["cont_id"].ToString();
                    cLabel.cs_code = cid["cs_code"].ToString();
                    cLabel.cup_id = cid["cup_id"].ToString();
                    cLabel.cup_idx = Convert.ToInt32(cid["cup_idx"]);
                    cLabel.cup_instrument = cid.ToInt("inst_id", false).Value;
                    cLabel.w_name = cid["w_name"].ToString();
                    cLabel.num = Convert.ToInt32(cid["cs_labels"]);
                    cLabel.cup_seq = cid["cont_id"].ToString(); ;
                    cLabel.cup_trayCup = cid["cont_id"].ToString();
                    containerLabel.Add(cLabel);
                }
            }

            List<String> codes = new List<string>();

            // For each container, the distinct test codes of all its cups go into ftestlist for
            // TestList.
            foreach (ContainerLabels tco in containerLabel)
            {
                ftestlist.Clear();
                query = string.Format(@"
SELECT DISTINCT
    ts.ts_code, cn.cont_id
FROM cups c
LEFT JOIN ctests ct ON ct.ct_cup = c.cup_idx
LEFT JOIN teststatic ts ON ts.ts_id = ct.ct_tsid
LEFT JOIN containerstatic cs ON cs.cs_id = c.cup_container
LEFT JOIN container cn ON cn.cont_sid = c.cup_sid AND cn.cont_contid = cs.cs_id
WHERE c.cup_sid = {0}
AND cn.cont_id = {1}
ORDER BY cn.cont_id", fThisSample.s_id.Get(), tco.cont_id);
                result = patientHelper.genericDtQuery(query);
                foreach (DataRow dr in result.Rows)
                {
                    ftestlist.Add(dr["ts_code"].ToString());
                }

                // The instrument's own script is tried first; a null instrument selects the
                // default script. A container with neither script prints nothing and is not
                // listed. A cup with no instrument gets an empty one, which refers to nothing.
                fthisScript = scriptHelper.readLableScriptByInst(tco.cup_instrument);
                if (fthisScript == null)
                {
                    fthisScript = scriptHelper.readLableScriptByInst(null);
                }
                if (fthisScript != null)
                {
                    fthisInstrument = workstationHelper.readInstrument(tco.cup_instrument) ?? new Instrument();
                    fcurrentContainer = tco;

                    LabelsToPrint lp = new LabelsToPrint();
                    lp.oInstrument = fthisInstrument;
                    lp.oLabelScript = fthisScript;
                    listOfLabels.Add(lp);

                    // A failing copy ends the copies for that container. Its error is recorded and
                    // the next container is still tried.
                    for (int print = 0; print < tco.num; print++)
                    {
                        if ((labelError = printLabel()) != string.Empty)
                        {
                            // Errors are joined with Environment.NewLine, so with two errors E1
                            // and E2 the method returns "E1", a line break, then "E2".
                            canPrint = canPrint == string.Empty ? labelError : canPrint + Environment.NewLine + labelError;
                            break;
                        }
                    }
                }
            }
            // The script for instrument -1, when one exists, prints once after the loop. It uses
            // the container and instrument left in the fields by the last container printed, and
            // is listed with a null instrument.
            fthisScript = scriptHelper.readLableScriptByInst(-1);
            if (fthisScript != null)
            {
                LabelsToPrint lp = new LabelsToPrint();
                lp.oInstrument = null;
                lp.oLabelScript = fthisScript;
                listOfLabels.Add(lp);
                if ((labelError = printLabel()) != string.Empty)
                    canPrint = canPrint == string.Empty ? labelError : canPrint + Environment.NewLine + labelError;
            }

            return canPrint;
        }

        /// <summary>
        /// Prints one cup with a script given by the caller, using printer model "2824". The
        /// container query must return at least one row; only the first row is used. The patient's
        /// first sample becomes fThisSample. A script error is thrown as an ArgumentException
        /// before anything is sent. Unlike printLabel, send errors are not caught here.
        /// </summary>
        public void PrintLabel(Cup cup, xLabelPrinter printer, string script)
        {

            PatientHelper patientHelper = new PatientHelper();
            // Reads the sample's containers. The sample id goes into both the join condition and
            // the filter.
            string query = string.Format(@"
SELECT
    *
FROM
    containerstatic cs
Left Join container c ON c.cont_sid = {0} and c.cont_contid = cs.cs_id
WHERE
    c.cont_sid = {1}", cup.cup_sid.Get(), cup.cup_sid.Get());
            DataTable result = new DataTable();
            result = patientHelper.genericDtQuery(query);

            // Result.Rows[0] is used as the container, so the cup's own container is not matched
            // here.
            DataRow cid = result.Rows[0];
            ContainerLabels cLabel = new ContainerLabels();
            cLabel.cont_id = cid["cont_id"].ToString();
            cLabel.cs_code = cid["cs_code"].ToString();
            cLabel.cup_id = cup.cup_id.Get();
            cLabel.cup_idx = cup.cup_idx.Get().Value;
            // cup_instrument is stored as 0. The instrument is read from the cup itself, and an
            // empty Instrument is used when none is found.
            cLabel.cup_instrument = 0;
            cLabel.w_name = String.Empty;
            cLabel.num = Convert.ToInt32(cid["cs_labels"]);
            cLabel.cup_seq = cid["cont_id"].ToString(); ;
            cLabel.cup_trayCup = cid["cont_id"].ToString();
            fcurrentContainer = cLabel;


            WorkstationHelper workstationHelper = new WorkstationHelper();
            fthisInstrument = workstationHelper.readInstrument(cup.cup_instrument.Get()) ?? new Instrument();
            ftestlist = new List<string>();
            query = string.Format(@"
SELECT
    *
FROM
    ctests ct
LEFT JOIN teststatic ts ON ts.ts_id = ct.ct_tsid
WHERE ct.ct_cup = {0}
", cup.cup_idx.Get());
            result = patientHelper.genericDtQuery(query);
            foreach (DataRow dr in result.Rows)
            {
                ftestlist.Add(dr["ts_code"].ToString());
            }


            fThisPatient = patientHelper.readBySample(cup.cup_sid.Get());
            // The first sample of the patient becomes fThisSample, which LabNo, Location and Coldt
            // read.
            fThisSample = fThisPatient.samplist[0];
            vFunctionArgs functionArgs = new vFunctionArgs();
            // Each call of this method renders script with the fixed printer model "2824".
            string l = returnLabel(script, "2824", out functionArgs);
            if (functionArgs.ErrorTxt != null)
                throw new ArgumentException(functionArgs.ErrorTxt.ToString());
            // Only a Local printer gets a raw send. Every other location, NotFound and NotUsed
            // included, is queued as a message.
            if (printer.device.dev_location == DeviceLocation.Local)
            {
                RawPrinterHelper.SendStringToPrinter(printer.device.dev_name.Get(), l);
            }
            else
            {
                xwmPrint mPrintRequest = new xwmPrint();
                mPrintRequest.MessageUid = Guid.NewGuid();
                mPrintRequest.SendingEntityUidType = kvKey.UidGuid;
                mPrintRequest.SendingEntityUid = Guid.Parse(globalData.xLabGUID);
                mPrintRequest.RecipientEntityUidType = kvKey.UidType;
                mPrintRequest.RecipientEntityUid = Guid.Parse(printer.device.dev_guid.Get());
                mPrintRequest.SourceDeviceUid = Guid.NewGuid();
                mPrintRequest.BlobType = kvKey.LabelCommandBlob;
                mPrintRequest.StringBlob = l;

                // xWmPrint's explicit conversion to byte[] produces the message body stored in the
                // queue item.
                byte[] message = (byte[])mPrintRequest;

                DSQueue queItem = new DSQueue();
                queItem.dsq_status = DSQStatus.New;
                queItem.dsq_type = DSQDirection.Outbound;
                queItem.dsq_messagetype = DSQMessageType.Label;
                queItem.dsq_typeid = 0;
                queItem.dsq_dtadd.Set(DateTime.Now);
                queItem.dsq_destdevice.Set(printer.device.dev_guid.Get());
                queItem.dsq_sourcedevice.Set(globalData.xLabGUID);
                queItem.dsq_datatype = DSQDataType.WireMessage;
                queItem.dsq_data = message;
                queItem.dsq_sourceUID.Set(mPrintRequest.MessageUid.ToString());
                // dsq_dtdstry gets the same timestamp as dsq_dtadd.
                queItem.dsq_dtdstry.Set(queItem.dsq_dtadd.Get());
                DSQueueHelper dsqHelper = new DSQueueHelper();
                dsqHelper.writeDSQueue(queItem);
            }
        }
        /// <summary>
        /// Renders fthisScript for this printer and delivers it. The return is the script error
        /// text, or empty. A NotFound or NotUsed printer prints nothing and still returns empty, so
        /// callers treat it as success.
        /// </summary>
        public string printLabel(xLabelPrinter thisLabelPrinter)
        {
            vFunctionArgs functionArgs = new vFunctionArgs();

            if (thisLabelPrinter.device.dev_location == DeviceLocation.NotFound ||
                thisLabelPrinter.device.dev_location == DeviceLocation.NotUsed)
            {
                return string.Empty;
            }
            // fthisScript and the shared sample and container fields must already be set, because
            // the printer's model is the only input taken from the printer.
            string IndividualLabel = returnLabel(fthisScript.lbl_script.Get(), (thisLabelPrinter.lpd_model.Get()), out functionArgs);

            if (functionArgs.ErrorTxt != null) return functionArgs.ErrorTxt.ToString();

            if (thisLabelPrinter.device.dev_location == DeviceLocation.Local)
            {
                // Send failures on a local printer are logged with the printer name and label text
                // and then swallowed, so the method still returns empty.
                try
                {
                    RawPrinterHelper.SendStringToPrinter(thisLabelPrinter.device.dev_name.Get(), IndividualLabel);
                }
                catch (Exception e)
                {
                    logger.logEvnt(xLogger.ErrorType.Application, "LabelHelper", e.Message.ToString() + Environment.NewLine + thisLabelPrinter.device.dev_name.Get() + Environment.NewLine + IndividualLabel);

                }
            }
            else
            {
                // Remote printing is sent as a message to Queue
                xwmPrint mPrintRequest = new xwmPrint();
                // The message gets a new id, sender and recipient ids parsed as GUIDs from
                // globalData.xLabGUID and the printer's dev_guid, and the label text as a label
                // command blob. Guid.Parse throws on a malformed id.
                mPrintRequest.MessageUid = Guid.NewGuid();
                mPrintRequest.SendingEntityUidType = kvKey.UidGuid;
                mPrintRequest.SendingEntityUid = Guid.Parse(globalData.xLabGUID);
                mPrintRequest.RecipientEntityUidType = kvKey.UidType;
                mPrintRequest.RecipientEntityUid = Guid.Parse(thisLabelPrinter.device.dev_guid.Get());
                mPrintRequest.SourceDeviceUid = Guid.NewGuid();
                mPrintRequest.BlobType = kvKey.LabelCommandBlob;
                mPrintRequest.StringBlob = IndividualLabel;

                byte[] message = (byte[])mPrintRequest;

                DSQueue queItem = new DSQueue();
                queItem.dsq_status = DSQStatus.New;
                queItem.dsq_type = DSQDirection.Outbound;
                queItem.dsq_messagetype = DSQMessageType.Label;
                queItem.dsq_typeid = 0;
                queItem.dsq_dtadd.Set(DateTime.Now);
                queItem.dsq_destdevice.Set(thisLabelPrinter.device.dev_guid.Get());
                queItem.dsq_sourcedevice.Set(globalData.xLabGUID);
                queItem.dsq_datatype = DSQDataType.WireMessage;
                queItem.dsq_data = message;
                queItem.dsq_sourceUID.Set(mPrintRequest.MessageUid.ToString());
                queItem.dsq_dtdstry.Set(queItem.dsq_dtadd.Get());
                DSQueueHelper dsqHelper = new DSQueueHelper();
                dsqHelper.writeDSQueue(queItem);
            }
            if (functionArgs.ErrorTxt == null) return string.Empty;

            return functionArgs.ErrorTxt.ToString();
        }

        /// <summary>
        /// Renders and sends with the printer found by getLabelPrinter, using whatever script,
        /// container, instrument and test list the caller left in the fields.
        /// </summary>
        private String printLabel()
        {
            vFunctionArgs functionArgs = new vFunctionArgs();

            xLabelPrinter thisLabelPrinter = getLabelPrinter();

            return printLabel(thisLabelPrinter);
        }

        /// <summary>
        /// The printer location tells printLabel what to do. NotUsed means the label flag is not
        /// set in xClientFlags. NotFound means no printer name is configured or the name does not
        /// match a known printer. Otherwise the printer record is returned as read.
        /// </summary>
        public xLabelPrinter getLabelPrinter()
        {
            xLabelPrinter thisLabelPrinter = new xLabelPrinter();
            // A zero result of the AND means the XLABELS bit is off, and labels are disabled for
            // this client.
            if ((globalData.xClientFlags & GlobalData.Instance.XLABELS) == 0)
            {


                thisLabelPrinter.device.dev_location = DeviceLocation.NotUsed;
                return thisLabelPrinter;
            }

            if (globalData.xClientLabelPrinter == null || globalData.xClientLabelPrinter == string.Empty)
            {
                thisLabelPrinter.device.dev_location = DeviceLocation.NotFound;
                return thisLabelPrinter;
            }
            xDeviceHelper helper = new xDeviceHelper();
            thisLabelPrinter = helper.readLabelPrinter(globalData.xClientLabelPrinter);
            if (thisLabelPrinter == null)
            {
                thisLabelPrinter = new xLabelPrinter();
                thisLabelPrinter.device.dev_location = DeviceLocation.NotFound;
            }

            return thisLabelPrinter;
        }


        /// <summary>
        /// Evaluates one script piece and returns its result, or its error text. Only
        /// ArgumentException and EvaluationException are turned into ErrorTxt. Any other exception,
        /// such as one from a null patient field, goes back to the caller.
        /// </summary>
        private vFunctionArgs validateLabel(string expression)
        {
            vFunctionArgs sResult = new vFunctionArgs();
            object convertedResult;
            Expression expr = new Expression(expression);

            // The handler is chosen per call from labelstate, so the same script can be checked
            // against placeholders or rendered against the loaded sample.
            if (labelstate == LabelState.Validate)
                expr.EvaluateFunction += new EvaluateFunctionHandler(xLabelValidation);
            else
                expr.EvaluateFunction += new EvaluateFunctionHandler(xLabel);


            convertedResult = null;
            sResult.Result = null;

            try
            {
                convertedResult = expr.Evaluate();
                sResult.Result = convertedResult;
            }
            catch (ArgumentException Aex)
            {
                // Exception thrown by the parser
                // Generaly errors while parsing an expression
                sResult.ErrorTxt = Aex.Message;
            }
            catch (EvaluationException Eex)
            {
                // Exception thrown by the expression evaluation
                sResult.ErrorTxt = Eex.Message;
            }
            if (labelstate == LabelState.Validate)
                expr.EvaluateFunction += new EvaluateFunctionHandler(xLabelValidation);
            else
                expr.EvaluateFunction += new EvaluateFunctionHandler(xLabel);
            expr.EvaluateFunction -= new EvaluateFunctionHandler(xLabelValidation);

            return sResult;
        }

        // Here we will test all the parameters against knowns and error check. We will not
        //   modify the  informaiton that we will ultimately use to produce the labels and we will not 
        //   do any database access so that we can remain flexible enough to call this from a label
        //   builder interface.

        String makeJustify(String type_, Int32 len_, String value_)
        {
            // A null value gives "". A value longer than len_ is returned whole, never cut. LJ
            // never pads. Example: ("RJZF", 8, "123456") gives "00123456", and ("RJSF", 8,
            // "123456") gives "  123456". An unknown type throws only when the value fits in len_.
            if (value_ == null) return String.Empty;
            if (value_.Length > len_) return value_;
            switch (type_)
            {
                case "LJ":
                    return value_;
                case "RJSF":
                    return value_.PadLeft(len_);
                case "RJZF":
                    return value_.PadLeft(len_, '0');
                default:
                    throw new ArgumentException(string.Format("{0} invalid justification", type_));
            }
        }

        /// <summary>
        /// Accepts the same functions and argument rules as xLabel but returns fixed placeholder
        /// values and reads no patient, sample or container, so a script can be checked before any
        /// data is loaded.
        /// </summary>
        private void xLabelValidation(string name, FunctionArgs args)
        {
            Int32 outint;
            String retstring;
            switch (name)
            {
                // THis is not a real label instruction, but a simple interface for setting the home position
                // for subsequent labels
                case "SetHome":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two arguments", name));

                    // TryParse writes straight into the home fields, so a failed parse leaves 0
                    // there before the exception is thrown.
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out labelHomex))
                        throw new ArgumentException(String.Format("{0} x Size must be an integer between 0 and 200", name));
                    if (!Int32.TryParse(args.Parameters[1].ToString(), out labelHomey))
                        throw new ArgumentException(String.Format("{0} y Size must be an integer between 0 and 200", name));
                    args.Result = "\x01";
                    break;
                // we are a handling a translation of the pseudo code into Evaluateable syntax. Translation is performed
                // by dumping the pseudo code within double qoutes and making a function call
                case "Out":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    // An integer argument is returned as a number. Anything else has to be three
                    // characters ending in H or h.
                    if (Int32.TryParse(args.Parameters[0].ToString(), out outint))
                    {
                        args.Result = outint;
                        return;
                    }

                    Char[] hex = args.Parameters[0].ToString().ToCharArray();
                    if (hex.Length != 3)
                        throw new ArgumentException(String.Format("{0} has incorrect number of characters in its parameter", name));

                    if (hex[2] != 'H' && hex[2] != 'h')
                        throw new ArgumentException(String.Format("{0} Parameter has incorrect Hex specifier", name));

                    // Convert.ToInt32 on a char gives its character code, so "1BH" becomes 0x31
                    // and 0x42 and the result is "3142".
                    Int32 A = Convert.ToInt32(hex[0]);
                    Int32 B = Convert.ToInt32(hex[1]);
                    args.Result = String.Format("{0:X}{1:X}", A, B);
                    break;
                case "SetBarCodeWidth":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    Int32 barcodewidth = 0;
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out barcodewidth))
                        throw new ArgumentException(String.Format("{0} Width Size must be an integer between 1 and 10", name));
                    if (barcodewidth < 1 || barcodewidth > 10)
                        throw new ArgumentException(String.Format("{0} Width Size must be an integer between 1 and 10", name));
                    barcodeWidth = barcodewidth;
                    args.Result = "\x01";
                    break;
                case "SetFontSize":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    Int32 fntsz = 0;
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out fntsz))
                        throw new ArgumentException(String.Format("{0} Font Size must be an integer between 6 and 20", name));
                    if (fntsz < 6 || fntsz > 20)
                        throw new ArgumentException(String.Format("{0} Font Size must be an integer between 6 and 20", name));
                    // millimeters to inches, inches to points, and we will work off the printheads resolution so we have font of the right size
                    fontSize = fntsz * resolution / 72;
                    args.Result = "\x01";
                    break;
                case "PatName":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two parameters", name));
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));
                    string val;
                    switch (args.Parameters[1].ToString().ToUpper())
                    {
                        case "PLNFN":
                            val = "Lastname, Firstname";
                            break;
                        case "PLN":
                            val = "Lastname";
                            break;
                        case "PLNFI":
                            val = "Lastname, F";
                            break;

                        default:
                            throw new ArgumentException(String.Format("{0} Parameter two is not a valid Keyword", args.Parameters[1].ToString()));
                    }

                    // The placeholder is cut to the first argument's length. Example:
                    // PatName(10,PLNFN) gives "Lastname, ".
                    if (val.Length > outint)
                        val = val.Substring(0, outint);
                    args.Result = val;
                    break;
                case "DOB":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no arguments", name));
                    // Today's date stands in for the birth date during validation.
                    DateTime dt = DateTime.Now;
                    string tmpstr = dt.ToShortDateString();
                    args.Result = tmpstr;
                    break;
                case "Sex":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no arguments", name));
                    args.Result = "F";
                    break;
                case "Location":
                    LocationsHelper Lhelper = new LocationsHelper();
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one parameter", name));

                    if (args.Parameters[0].ToString().ToUpper() == "CODE")
                        args.Result = "Code";
                    else
                        args.Result = "Location Name";
                    break;

                case "LabNo":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two parameters", name));

                    outint = 0;
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));

                    // Checks the justification keyword against a sample accession. Example:
                    // LabNo(8,RJZF) gives "00123456".
                    val = makeJustify(args.Parameters[1].ToString().ToUpper(), outint, "123456");
                    args.Result = val;
                    break;
                case "Pid":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));
                    val = "987654321";
                    args.Result = val;
                    break;
                case "Tube":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));
                    args.Result = "RedTop";
                    break;
                case "Coldt":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));
                    args.Result = DateTime.Now.ToString();
                    break;
                case "TestList":
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one parameter", name));
                    retstring = String.Empty;
                    // Example: TestList(2) gives "[Code0] [Code1] ", one placeholder for each
                    // requested code.
                    for (Int32 ti = 0; ti < Convert.ToInt32(args.Parameters[0]); ti++)
                        retstring = String.Format("{0}[{1}{2}] ", retstring, "Code", ti);

                    args.Result = retstring;
                    break;
                case "BarCode":
                    if (args.Parameters.Length < 2 || args.Parameters.Length > 3)
                        throw new ArgumentException(String.Format("{0} takes two or three Parameters", name));

                    // barcodeHight is not reset to 50 here as it is in xLabel, so a height given
                    // once carries over to later BarCode calls in validation.
                    if (args.Parameters.Length == 3)
                        barcodeHight = (Int32)(args.Parameters[2]);

                    String barcodeCommand;
                    String heightAndWidth =string.Empty;
                    switch (args.Parameters[1].ToString().ToUpper())
                    {
                        case "BC39":
                            barcodeCommand =
                                string.Format("^B3N,N,{0},Y", barcodeHight);
                            break;
                        case "BCS2OF5":
                            barcodeCommand = String.Format("^B1N,N,{0},Y", barcodeHight);
                            break;
                        case "BC128":
                            barcodeCommand = String.Format("^BCN,{0},Y,N,Y", barcodeHight);
                            break;
                        default:
                            throw new ArgumentException(String.Format("{0} Parameter two is not a valid Keyword", args.Parameters[1].ToString()));
                    }
                    // The width from SetBarCodeWidth is used once and then cleared, so only the
                    // next barcode gets it.
                    if (barcodeWidth != 0)
                    {
                        heightAndWidth = String.Format("^BY{0},3.0", barcodeWidth);
                        barcodeWidth = 0;
                    }
                    else
                    {
                        heightAndWidth = String.Format("^BY{0},3.0", 2);
                    }
                    args.Result = heightAndWidth + String.Format("{0}^FD{1}", barcodeCommand, args.Parameters[0].ToString());
                    break;
                case "Container":
                    if (args.Parameters.Length > 2)
                        throw new ArgumentException(String.Format("{0} too many parameters", name));
                    outint = 0;
                    if (args.Parameters.Length != 0 && !Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));

                    // With no arguments the length is 0 and the type is LJ, so the sample
                    // container number is returned unchanged.
                    val = "LJ";
                    if (args.Parameters.Length == 2)
                        val = args.Parameters[1].ToString().ToUpper();
                    retstring = String.Empty;
                    retstring = makeJustify(val, outint, "10001234");
                    args.Result = retstring;
                    break;
                default:
                    throw new EvaluationException(String.Format("{0} Unknown Function!", name));

            }
        }



        /// <summary>
        /// Custom functions for real rendering. Each function checks its arguments, throws
        /// ArgumentException or EvaluationException with a message that returnLabel passes back to
        /// the caller, and sets args.Result from fThisPatient, fThisSample, fcurrentContainer,
        /// fthisInstrument or ftestlist.
        /// </summary>
        private void xLabel(string name, FunctionArgs args)
        {
            Char[] hex = null;
            int outint = 0;
            string retstring;
            switch (name)
            {
                // THis is not a real label instruction, but a simple interface for setting the home position
                // for subsequent labels
                case "SetHome":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two arguments", name));

                    if (!Int32.TryParse(args.Parameters[0].ToString(), out labelHomex))
                        throw new ArgumentException(String.Format("{0} x Size must be an integer between 0 and 200", name));
                    if (!Int32.TryParse(args.Parameters[1].ToString(), out labelHomey))
                        throw new ArgumentException(String.Format("{0} y Size must be an integer between 0 and 200", name));
                    args.Result = "\x01";
                    break;
                // we are a handling a translation of the pseudo code into Evaluateable syntax. Translation is performed
                // by dumping the pseudo code within double qoutes and making a function call
                case "Out":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    // An integer argument is returned as a number, and returnLabel writes it as
                    // its decimal text.
                    if (Int32.TryParse(args.Parameters[0].ToString(), out outint))
                    {
                        args.Result = outint;
                        return;
                    }

                    // THe output format for a hex character defnition is ##H.
                    hex = args.Parameters[0].ToString().ToCharArray();
                    if (hex.Length != 3)
                        throw new ArgumentException(String.Format("{0} has incorrect number of characters in its parameter", name));

                    if (hex[2] != 'H' && hex[2] != 'h')
                        throw new ArgumentException(String.Format("{0} Parameter has incorrect Hex specifier", name));

                    // Do this because if we login via a Visual Studio Remote Connection, culture deems characters as integers
                    // Because this is ANSCII we will get away with this. we do not need to pad the characters from 08h to 8,,
                    // But there is no harm in this as long as the printers support 
                    Int32 A = Convert.ToInt32(hex[0]);
                    Int32 B = Convert.ToInt32(hex[1]);
                    // Example: Out('06H') gives the codes of '0' and '6', 0x30 and 0x36, so the
                    // result is "3036".
                    args.Result = String.Format("{0:X}{1:X}", A, B);
                    break;
                case "SetBarCodeWidth":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    Int32 barcodewidth = 0;
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out barcodewidth))
                        throw new ArgumentException(String.Format("{0} Width Size must be an integer between 1 and 10", name));
                    if (barcodewidth < 1 || barcodewidth > 10)
                        throw new ArgumentException(String.Format("{0} Width Size must be an integer between 1 and 10", name));
                    barcodeWidth = barcodewidth;
                    args.Result = "\x01";
                    break;
                case "SetFontSize":
                    if (args.Parameters.Length == 0 || args.Parameters.Length > 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one argument", name));

                    Int32 fntsz = 0;
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out fntsz))
                        throw new ArgumentException(String.Format("{0} Font Size must be an integer between 6 and 20", name));
                    if (fntsz < 6 || fntsz > 20)
                        throw new ArgumentException(String.Format("{0} Font Size must be an integer between 6 and 20", name));
                    // millimeters to inches, inches to points, and we will work off the printheads resolution so we have font of the right size
                    fontSize = (fntsz * resolution) / 72;
                    args.Result = "\x01";
                    break;
                case "PatName":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two parameters", name));
                    if (!Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));
                    string val;
                    switch (args.Parameters[1].ToString().ToUpper())
                    {
                        case "PLNFN":
                            // There is no space after the comma, and the result is cut to the
                            // first argument's length, so PLNFN with a limit of 6 keeps only the
                            // first six characters of "Last,First".
                            val = String.Format("{0},{1}", fThisPatient.pt_lname.Get(), fThisPatient.pt_fname.Get());
                            break;
                        case "PLN":
                            val = fThisPatient.pt_lname.Get();
                            break;
                        case "PLNFI":
                            // PLNFI keeps only the first character of the first name.
                            val = String.Format("{0},{1}", fThisPatient.pt_lname.Get(), fThisPatient.pt_fname.Get().Substring(0, 1));
                            break;

                        default:
                            throw new ArgumentException(String.Format("{0} Parameter two is not a valid Keyword", args.Parameters[1].ToString()));
                    }

                    if (val.Length > outint)
                        val = val.Substring(0, outint);
                    args.Result = val;
                    break;
                case "DOB":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no arguments", name));
                    DateTime dt = fThisPatient.pt_dob.Get();
                    string tmpstr = dt.ToShortDateString();
                    args.Result = tmpstr;
                    break;
                case "Sex":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no arguments", name));
                    args.Result = fThisPatient.pt_sex.Get();
                    break;
                case "Location":
                    LocationsHelper Lhelper = new LocationsHelper();
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one parameter", name));
                    // The sample's order location is looked up. No match gives an empty string,
                    // and an argument of CODE selects the code instead of the name.
                    LOCATIONS lloc = Lhelper.readLocation(fThisSample.s_orderlocation_);

                    if (lloc == null)
                        args.Result = String.Empty;
                    else if (args.Parameters[0].ToString().ToUpper() == "CODE")
                        args.Result = lloc.loc_code.Get();
                    else
                        args.Result = lloc.loc_name.Get();
                    break;

                case "LabNo":
                    if (args.Parameters.Length != 2)
                        throw new ArgumentException(String.Format("{0} takes exactly two parameters", name));

                    if (!Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));
                    // The sample's accession number is padded to the first argument's width, or
                    // returned whole when it is longer.
                    val = makeJustify(args.Parameters[1].ToString().ToUpper(), outint, fThisSample.s_accno.Get());
                    args.Result = val;
                    break;
                case "Pid":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));
                    val = fThisPatient.pt_mrn.Get();
                    args.Result = val;
                    break;
                case "Tube":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));

                    args.Result = fcurrentContainer.cs_code;
                    break;
                case "Coldt":
                    if (args.Parameters.Length != 0)
                        throw new ArgumentException(String.Format("{0} takes no parameters", name));
                    args.Result = fThisSample.s_dtcollected.Get();
                    break;
                case "TestList":
                    if (args.Parameters.Length != 1)
                        throw new ArgumentException(String.Format("{0} takes exactly one parameter", name));
                    TestHelper tempOrdering = new TestHelper();

                    // When testListCount equals the sample's order count, a single space is
                    // printed instead of the codes.
                    if (testListCount == fThisSample.orders.Count)
                    {
                        args.Result = " ";
                    }
                    else
                    {
                        retstring = String.Empty;
                        // Up to n codes from ftestlist are printed, each in brackets and with no
                        // separator. Example: TestList(2) with codes A, B, C gives "[A][B]", and a
                        // shorter list stops at its end.
                        for (Int32 ti = 0; ti < Convert.ToInt32(args.Parameters[0]); ti++)
                        {
                            if (ti == ftestlist.Count) break;
                            retstring = string.Format("{0}[{1}]", retstring, ftestlist[ti]);
                        }
                        args.Result = retstring;
                    }
                    break;
                case "BarCode":
                    if (args.Parameters.Length < 2 || args.Parameters.Length > 3)
                        throw new ArgumentException(String.Format("{0} takes two or three Parameters", name));
                    // The height goes back to 50 on each call unless a third argument gives one,
                    // so heights do not carry over between barcodes here.
                    barcodeHight = 50;
                    if (args.Parameters.Length == 3)
                        barcodeHight = Convert.ToInt32(args.Parameters[2]);

                    String barcodeCommand;
                    string retvalue = String.Empty;

                    switch (args.Parameters[1].ToString().ToUpper())
                    {
                        case "BC39":
                            barcodeCommand =
                                string.Format("^B3N,N,{0},Y", barcodeHight);
                            break;
                        case "BCS2OF5":
                            barcodeCommand = String.Format("^B1N,N,{0},Y", barcodeHight);
                            break;
                        case "BC128":
                            barcodeCommand = String.Format("^BCN,{0},Y,N,Y", barcodeHight);
                            break;
                        default:
                            throw new ArgumentException(String.Format("{0} Parameter two is not a valid Keyword", args.Parameters[1].ToString()));
                    }

                    // The width from SetBarCodeWidth is used once and then cleared. The default
                    // module width is 2, so BarCode('123',BC39) gives "^BY2,3.0^B3N,N,50,Y^FD123".
                    if (barcodeWidth != 0)
                    {
                        retvalue = String.Format("^BY{0},3.0", barcodeWidth);
                        barcodeWidth = 0;
                    }
                    else
                    {
                        retvalue = String.Format("^BY{0},3.0", 2);
                    }
                    // The result contains "^B", which makes returnLabel place it in its own field
                    // at the current vertical position.
                    args.Result = retvalue + String.Format("{0}^FD{1}", barcodeCommand, args.Parameters[0].ToString());
                    break;
                case "Container":
                    if (args.Parameters.Length > 2)
                        throw new ArgumentException(String.Format("{0} too many parameters", name));
                    if (args.Parameters.Length != 0 && !Int32.TryParse(args.Parameters[0].ToString(), out outint))
                        throw new ArgumentException(String.Format("{0} First parameter must be a integer", name));

                    val = "LJ";
                    if (args.Parameters.Length == 2)
                        val = args.Parameters[1].ToString().ToUpper();
                    retstring = String.Empty;
                    // The instrument's reference mode picks what is printed. Accession and
                    // Container both print cup_id, Sequence prints cup_seq, and TrayCup prints
                    // cup_trayCup without justification. Any other mode prints an empty string.
                    switch (fthisInstrument.inst_referenceby)
                    {
                        case WorkstationRefBy.Accession:
                            retstring = makeJustify(val, outint, fcurrentContainer.cup_id);
                            break;
                        case WorkstationRefBy.Container:
                            retstring = makeJustify(val, outint, fcurrentContainer.cup_id);
                            break;
                        case WorkstationRefBy.Sequence:
                            retstring = makeJustify(val, outint, fcurrentContainer.cup_seq);
                            break;
                        case WorkstationRefBy.TrayCup:
                            retstring = fcurrentContainer.cup_trayCup;
                            break;
                    }
                    args.Result = retstring;
                    break;
                default:
                    throw new EvaluationException(String.Format("{0} Unknown Function!", name));

            }
        }
    }
}
