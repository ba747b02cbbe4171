using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Evaluant.Calculator;
using xEngine.Framework;

namespace peldaBex
{
    public class Functions
    {
        /// <summary>
        /// Tags each entry getVargList records. Calls without a result code are Function, and
        /// Result( becomes Result. Both Rflag( and Dflag( are recorded as Rflag.
        /// allResultsAvailable treats every entry that is not Function as a result code to resolve
        /// to an id.
        /// </summary>
        public enum VargType
        {
            Result,
            Function,
            Rflag,
            Dflag
        };
        /// <summary>
        /// Copy of the list handed to validateExpression. retValue looks supplied values up in it
        /// by name, so it only holds meaningful data during and after a validation call.
        /// </summary>
        private List<Varg> vArgList;
        /// <summary>
        /// Evaluation context for xFunction. doCalculation and selectReflex assign all three before
        /// evaluating. A direct evaluateExpression call must set them first, because xFunction
        /// reads the patient's birth date and the sample's collection time on every call, whatever
        /// function is named.
        /// </summary>
        public Patient fThisPatient { set; get; }
        public Visit fThisVisit { set; get; }
        public Sample fThisSample { set; get; }

        public bool validate { set; get; }
        /// <summary>
        /// Builds one CALCRESULTS per calculated result on the sample, skipping those whose status
        /// is D. Each entry carries the calculation script read by result id, the ids of the
        /// results that script reads, and an empty error, ready to be passed to doCalculation.
        /// </summary>
        public List<CALCRESULTS> setupCalculation(Sample thisSample)
        {
            List<CALCRESULTS> retData = new List<CALCRESULTS>();
            TestHelper helper = new TestHelper();
            vFunctionArgs Args = new vFunctionArgs();

            foreach (DResult thisResult in thisSample.resultList)
            {
                if ((thisResult.r_type == ResultTypes.Calculated) && (thisResult.r_status.Get() != "D"))
                {
                    CALCRESULTS thisCalc = new CALCRESULTS();
                    thisCalc.calc = helper.readCalculation(Convert.ToInt32(thisResult.r_rsid.Get()));
                    thisCalc.rsid = thisResult.r_rsid.Get();
                    // allResultsAvailable parses the script through getVargList and keeps only the
                    // ids found before any parse error. A script that fails early can therefore
                    // end up with an empty list, and doCalculation skips entries with no needed
                    // results.
                    thisCalc.neededResults = allResultsAvailable(thisCalc).Distinct().ToList();
                    thisCalc.error = string.Empty;
                    retData.Add(thisCalc);

                }
            }
            return retData;
        }
        /// <summary>
        /// Same setup as one entry of setupCalculation, for a single result id, without looking at
        /// the sample's results or their status.
        /// </summary>
        public CALCRESULTS readResults4Calc(int rsid)
        {
            CALCRESULTS thisCalc = new CALCRESULTS();
            TestHelper helper = new TestHelper();
            thisCalc.calc = helper.readCalculation(rsid);
            thisCalc.rsid = rsid;
            thisCalc.neededResults = allResultsAvailable(thisCalc).Distinct().ToList();
            thisCalc.error = string.Empty;
            return thisCalc;
        }
        /// <summary>
        /// Runs every calculation in listofCalcs whose neededResults include rsid. An entry runs
        /// only when each needed result has a row with status S, V or E whose raw value parses as a
        /// double. Entries are updated in place and the same list is returned. Example: with
        /// neededResults {12, 15}, rsid 15 and raw values '5.2' and '7', the script is evaluated; a
        /// raw value of '&gt;100' for 15 sets the result to CNC instead.
        /// </summary>
        public List<CALCRESULTS> doCalculation(Patient thisPatient, Visit thisVisit, Sample thisSample, List<CALCRESULTS> listofCalcs, int rsid)
        {
            // xFunction reads these while the scripts below are evaluated.
            fThisPatient = thisPatient;
            fThisVisit = thisVisit;
            fThisSample = thisSample;
            foreach (CALCRESULTS thisEntry in listofCalcs)
            {
                // A script that reads no results never runs here, even if it only uses patient
                // data such as Age().
                if (thisEntry.neededResults.Count == 0) continue;
                int available = 0;

                // Find returns 0 when rsid is not in the list, so this skips calculations that do
                // not read the given result; an rsid of 0 is skipped the same way.
                if (thisEntry.neededResults.Find(s => s == rsid) == 0) continue;
                foreach (int nres in thisEntry.neededResults)
                {
                    // available starts at 1 for each needed id and drops to 0 on the first missing
                    // or unusable result, which also ends the loop over needed ids.
                    available = 1;
                    var result = thisSample.resultList.FindAll(r =>
                    {
                        if (r.r_rsid.Get() == nres) if ((r.r_status.Get() == "S") || (r.r_status.Get() == "V") || (r.r_status.Get() == "E")) return true;
                        return false;
                    });
                    // No row with an accepted status means the input is not ready, so the
                    // calculation is left as it was.
                    if (result.Count == 0)
                        available = 0;

                    foreach (DResult thisResult in result)
                    {
                        if ((thisResult.r_status.Get() != "S") && (thisResult.r_status.Get() != "V") && (thisResult.r_status.Get() != "E"))
                        {
                            available = 0;
                            break;
                        }

                        double numericRes = 0;
                        // A non-numeric raw value marks the calculation as done with result CNC.
                        // An empty raw value only means the result has not been entered yet, so
                        // the entry is left untouched and can run on a later call.
                        if (!double.TryParse(thisResult.r_raw.Get(), out numericRes))
                        {
                            if (thisResult.r_raw.Get() != string.Empty)
                            {
                                thisEntry.isCalculated = true;
                                thisEntry.result = "CNC";
                            }
                            available = 0;
                            break;
                        }
                    }
                    if (available == 0)
                        break;
                }
                // An evaluation error is stored in error with an empty result. isCalculated is
                // still set, so the entry counts as processed either way.
                if (available != 0)
                {
                    vFunctionArgs Args = new vFunctionArgs();
                    Args = evaluateExpression(thisEntry.calc);
                    if (Args.ErrorTxt == null)
                    {
                        thisEntry.isCalculated = true;
                        thisEntry.result = Args.Result.ToString();
                        thisEntry.error = string.Empty;
                    }
                    else
                    {
                        thisEntry.isCalculated = true;
                        thisEntry.result = string.Empty;
                        thisEntry.error = Args.ErrorTxt.ToString();
                    }
                    
                }

            }
           return listofCalcs;
        }
        /// <summary>
        /// Runs one calculation for the current sample. On success or evaluation error it returns
        /// oCalc itself, updated in place.
        /// </summary>
        public CALCRESULTS doCalculation(Patient thisPatient, Visit thisVisit, Sample thisSample, CALCRESULTS oCalc)
        {
            CALCRESULTS retVal = new CALCRESULTS();
            fThisPatient = thisPatient;
            fThisVisit = thisVisit;
            fThisSample = thisSample;
            int available = 0;

            // Here and at the availability check below, a new CALCRESULTS comes back instead of
            // oCalc. Fields already set on oCalc, such as the CNC result below, are then only
            // visible through the caller's own reference.
            if (oCalc.neededResults.Count == 0) return retVal;
            foreach (int nres in oCalc.neededResults)
            {
                available = 1;
                var result = thisSample.resultList.FindAll(r =>
                {
                    if (r.r_rsid.Get() == nres) if ((r.r_status.Get() == "S") || (r.r_status.Get() == "V") || (r.r_status.Get() == "R")) return true;
                    return false;
                });
                
                // Each needed id must match exactly one row with status S, V or R. Two rows for
                // the same id block the calculation as much as a missing result does.
                if ((result.Count == 0)||(result.Count >1))
                {
                    available = 0;
                    break;
                }
                foreach (DResult thisResult in result)
                {
                    // Rows with status R pass the filter above but stop here, so an R result keeps
                    // the calculation from running.
                    if ((thisResult.r_status.Get() != "S") && (thisResult.r_status.Get() != "V"))
                    {
                        available = 0;
                        break;
                    }

                    double numericRes = 0;
                    if (!double.TryParse(thisResult.r_raw.Get(), out numericRes))
                    {
                        if (thisResult.r_raw.Get() != string.Empty)
                        {
                            oCalc.isCalculated = true;
                            oCalc.result = "CNC";
                        }
                        available = 0;
                        break;
                    }
                }

                if (available == 0)
                    break;
            }
            if (available == 0) return retVal;
            vFunctionArgs Args = new vFunctionArgs();
            Args = evaluateExpression(oCalc.calc);
            if (Args.ErrorTxt == null)
            {
                oCalc.isCalculated = true;
                oCalc.result = Args.Result.ToString();
                oCalc.error = string.Empty;
            }
            else
            {
                oCalc.isCalculated = true;
                oCalc.result = string.Empty;
                oCalc.error = Args.ErrorTxt.ToString();
            }

            return oCalc;

        }
        public string RemoveComments(string evalText, out vFunctionArgs args)
        {
            args = new vFunctionArgs();
            args.ErrorTxt = string.Empty;
            args.Result = 0;

            string expr=evalText;
            int nPos=0;
            int nPos2 = 0;
            int nLineEnd = 0;
            while ((nPos = expr.IndexOf("//")) != -1)
            {
                // The end-of-line position is relative to the comment start, so Remove drops the
                // comment text up to but not including the CRLF. With no CRLF after it, the
                // comment runs to the end of the text. Only CRLF ends a line comment, so with bare
                // LF line breaks everything after the // is removed.
                nLineEnd = expr.Substring(nPos).IndexOf("\r\n");
                if (nLineEnd == -1)
                    expr = expr.Remove(nPos);
                else
                    expr = expr.Remove(nPos, nLineEnd);
            }

            while ((nPos = expr.IndexOf("/*")) != -1)
            {
                nPos2 = expr.Substring(nPos).IndexOf("*/");
                expr = expr.Remove(nPos, nPos2 + 2);
            }
            // Only the counts are compared, not the order, so ')(' passes this check.
            if (CountChar('(',expr) != CountChar(')',expr))
                args.ErrorTxt = "Un-balanced parenthesis";


            return expr;
        }

        /// <summary>
        /// Checks a script's syntax and collects the names it references. Comments and all
        /// whitespace are removed. Then, for each entry in commandlist, every occurrence is found
        /// and its argument checked: test codes must exist; result codes must exist, be of a
        /// number-like type and differ from calcName; and patient functions take fixed arguments.
        /// The first problem stops the scan with a message in args.ErrorTxt and returns the entries
        /// found so far.
        /// </summary>
        public List<Varg> getVargList(string evalText, out vFunctionArgs args, string calcName)
        {
            TestHelper helper = new TestHelper();
            
            args = new vFunctionArgs();
            args.ErrorTxt = string.Empty;
            args.Result = 0;

            List<Varg> vList = new List<Varg>();
            string expression = RemoveComments(evalText, out args);
            // Unbalanced parentheses stop parsing before any command is scanned.
            if (!string.IsNullOrEmpty(args.ErrorTxt as string))
                return vList;

            string whitesp = string.Empty;

            expression = expression.Replace("\t\r\n", "");
            // All whitespace goes, including inside quotes, so Result('A B') is looked up as
            // result code AB.
            expression = System.Text.RegularExpressions.Regex.Replace(expression, @"\s+", "");
            foreach (string command in commandlist)
            {
                int StartPos = 0, FunctPosStart = 0, FunctPosEnd = 0;
                // Each command gets its own pass that searches from the start of the text.
                // StartPos moves past each handled call, so the next search finds the following
                // occurrence. Matching is case-sensitive, so If( or result( are not recognised.
                while ((FunctPosStart = expression.Substring(StartPos).IndexOf(command)) != -1)
                {
                    // FunctPosStart becomes the absolute index just after the opening parenthesis.
                    // FunctPosEnd below is the distance from there to the next ')', that is, the
                    // argument length. Example: in Result('GLU')+1 the call is found at 0,
                    // FunctPosStart is 7, FunctPosEnd is 5, and the argument is 'GLU' with its
                    // quotes.
                    FunctPosStart += command.Length + StartPos;
                    if (command == "Delete(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        string testCode = expression.Substring(FunctPosStart, FunctPosEnd);
                        // The argument must contain exactly two single quotes, that is, one quoted
                        // code. The quotes are stripped before the test lookup.
                        if (CountChar('\'', testCode) != 2)
                        {
                            args.ErrorTxt = string.Format("Invalid Test Code {0}", testCode);
                            return vList;
                        }
                        testCode = testCode.Replace("'", "");
                        TestsDto td= helper.readTestData(testCode);
                        if (td == null)
                        {
                            args.ErrorTxt = string.Format("Test Code does not exist {0}", testCode);
                            return vList;
                        }
                        // Only the function name is recorded, not the test code. Because
                        // addToVlist keeps one entry per name, several Delete calls yield a single
                        // entry.
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    if (command == "Order(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        string testCode = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', testCode) != 2)
                        {
                            args.ErrorTxt = string.Format("Invalid Test Code {0}", testCode);
                            return vList;
                        }
                        testCode = testCode.Replace("'", "");
                        TestsDto td = helper.readTestData(testCode);
                        if (td == null)
                        {
                            args.ErrorTxt = string.Format("Test Code does not exist {0}", testCode);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    if (command == "IsNotOrdered(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        string testCode = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', testCode) != 2)
                        {
                            args.ErrorTxt = string.Format("Invalid Test Code {0}", testCode);
                            return vList;
                        }
                        testCode = testCode.Replace("'", "");
                        TestsDto td = helper.readTestData(testCode);
                        if (td == null)
                        {
                            args.ErrorTxt = string.Format("Test Code does not exist {0}", testCode);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    if (command == "IsOrdered(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        string testCode = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', testCode) != 2)
                        {
                            args.ErrorTxt = string.Format("Invalid Test Code {0}", testCode);
                            return vList;
                        }
                        testCode = testCode.Replace("'", "");
                        TestsDto td = helper.readTestData(testCode);
                        if (td == null)
                        {
                            args.ErrorTxt = string.Format("Test Code does not exist {0}", testCode);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    if ((command == "Result(")||(command=="Rflag(")||(command == "Dflag("))
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        string resultCode = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', resultCode) != 2)
                        {
                            args.ErrorTxt = string.Format("Invalid Result Code {0}", resultCode);
                            return vList;
                        }
                        resultCode = resultCode.Replace("'", "");
                        // A calculation may not read its own result; calcName is the code of the
                        // result being defined.
                        if (resultCode == calcName)
                        {
                            args.ErrorTxt = "You cannot use the result of this Calculation within the Calculation";
                            return vList;
                        }
                        ResultDto thisResult = helper.getResultByCode(resultCode);
                        if (thisResult == null)
                        {
                            args.ErrorTxt = string.Format("{0} is not a valid result code", resultCode);
                            return vList;
                        }
                        // Only number-like types are accepted. PDF, image and text results are
                        // refused with specific messages, and any type not listed counts as
                        // unknown.
                        string restype = helper.returnResultType(Convert.ToInt32(thisResult.rs_type));
                        switch (restype)
                        {
                            case "P":
                                args.ErrorTxt = "You cannot use a PDF result in a Calculation";
                                return vList;
                            case "I":
                                args.ErrorTxt = "You cannot use an Image result in a Calculation";
                                return vList;
                            case "T":
                                args.ErrorTxt = "You cannot use a Text result in a Calculation";
                                return vList;
                            case "N":
                            case "C":
                            case "D":
                            case "A":
                            case "TH":
                                // Result( entries are named by result code, so allResultsAvailable
                                // can turn them into ids. Rflag( and Dflag( both land as Rflag
                                // entries under the same code. A code already present from another
                                // call is not added again.
                                if (command == "Result(")
                                    addToVlist(vList, resultCode, VargType.Result, false, restype, "Result");
                                else
                                    addToVlist(vList, resultCode, VargType.Rflag, false, restype, "Result Flag");
                                StartPos = FunctPosEnd + FunctPosStart;
                                break;
                            default:
                                args.ErrorTxt = "Unknown Result Type";
                                return vList;
                        }
                        continue;
                    }

                    if ((command == "Sex(") || (command == "Race(") || (command == "OrdDoc(") || (command == "OrdLoc(") || (command == "DOB(") || (command == "Fasting("))
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        // These functions must be written with empty parentheses. Any character
                        // before the next ')', or a missing ')', gives an error.
                        if (FunctPosEnd != 0)
                        {
                            args.ErrorTxt = string.Format("{0} does not support arguments", command);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        // Setting StartPos just past the '(' is enough here because the argument
                        // is empty.
                        StartPos = FunctPosStart;
                        continue;
                    }
                    if (command == "Age(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        // Age() with no argument is allowed and means whole years. Otherwise one
                        // quoted unit, H, D, M or Y, is required, matching the units xFunction
                        // handles.
                        if (FunctPosEnd == 0)
                        {
                            addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                            StartPos = FunctPosStart;
                            continue;
                        }
                        string arg = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', arg) != 2)
                        {
                            args.ErrorTxt = string.Format("Arguments are enclosed in ''' {0}", arg);
                            return vList;
                        }
                        arg = arg.Replace("'", "");
                        if ((arg != "H") && (arg != "D") && (arg != "M") && (arg != "Y"))
                        {
                            args.ErrorTxt = string.Format("Invalid argument for Sex{0}", arg);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;

                    }
                    // Height( and Weight( both require one quoted unit: IN or CM for height, LBS
                    // or KG for weight.
                    if (command == "Height(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        if (FunctPosEnd == 0)
                        {
                            args.ErrorTxt = "Height( requires an Argument ('IN' or 'CM')";
                            return vList;
                        }
                        string arg = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', arg) != 2)
                        {
                            args.ErrorTxt = string.Format("Arguments are enclosed in ''' {0}", arg);
                            return vList;
                        }
                        arg = arg.Replace("'", "");
                        if ((arg != "IN") && (arg != "CM"))
                        {
                            args.ErrorTxt = string.Format("Invalid Argument: {0}", arg);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    if (command == "Weight(")
                    {
                        FunctPosEnd = expression.Substring(FunctPosStart).IndexOf(")");
                        if (FunctPosEnd == 0)
                        {
                            args.ErrorTxt = "Height( requires an Argument ('IN' or 'CM')";
                            return vList;
                        }
                        string arg = expression.Substring(FunctPosStart, FunctPosEnd);
                        if (CountChar('\'', arg) != 2)
                        {
                            args.ErrorTxt = string.Format("Arguments are enclosed in ''' {0}", arg);
                            return vList;
                        }
                        arg = arg.Replace("'", "");
                        if ((arg != "LBS") && (arg != "KG"))
                        {
                            args.ErrorTxt = string.Format("Invalide Agrement: {0}", arg);
                            return vList;
                        }
                        addToVlist(vList, command.Substring(0, command.Length - 1), VargType.Function, false, null, command);
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }

                    if (command == "if(")
                    {
                        // Scans forward from just after if( and counts parentheses until the
                        // matching ')', with nLoop starting at 1 for the opening one. This keeps
                        // nested calls inside the argument. Example: if(Age()>5,1,0) yields the
                        // argument Age()>5,1,0.
                        int nLoop = 1;
                        FunctPosEnd = 0;
                        int k = FunctPosStart;
                        for (;k<expression.Length;k++,FunctPosEnd++)
                        {
                            if (expression[k] == '(') nLoop++;
                            if (expression[k] == ')')
                            {
                                nLoop--;
                                if (nLoop == 0)
                                    break;
                            }
                        }
                        if (nLoop != 0)
                        {
                            args.ErrorTxt = "mismatched parenthesis in if(";
                            return vList;   
                        }
                        string arg = expression.Substring(FunctPosStart, FunctPosEnd);
                        // Exactly two commas are required across the whole argument, nested calls
                        // included, so if(Pow(2,3)>5,1,0) is rejected with this message. Calls
                        // inside the if( are still checked on their own command passes, since each
                        // pass starts again from the beginning.
                        if (CountChar(',', arg) != 2)
                        {
                            args.ErrorTxt = "If( command missing a comma";
                            return vList;
                        }
                        StartPos = FunctPosEnd + FunctPosStart;
                        continue;
                    }
                    // Entries in commandlist without a branch above, such as Sqrt(, Log( or Pow(,
                    // arrive here, so any script containing them stops with this error.
                    args.ErrorTxt = "Invalid Command " + command;
                    return vList;
                }

            }
            return vList;
        }
        /// <summary>
        /// Names getVargList searches for, each written with its opening parenthesis. Age( appears
        /// twice, so Age calls are checked on two passes, and addToVlist keeps a single entry.
        /// </summary>
        private string[] commandlist = { "if(",
                                           "Sex(","Race(","OrdDoc(","OrdLoc(","Age(","DOB(","Fasting(","Height(","Weight(","Age(", "Rflag(","Dflag(","Result(",
                                          "Sqrt(",  "Log10(", "Log(", "Exp(", "Pow(", "Round(",
                                           "IsOrdered(","Order(","IsNotOrdered(","Delete(" };
        /// <summary>
        /// Runs every stored reflex rule against the sample and returns the order changes the rules
        /// requested. actionList is reset first because xFunction appends to it whenever an Order
        /// or Delete call is evaluated. The first rule that reports an error is shown in a message
        /// box, or logged when fMsgBox is false. hasError is then set, and the actions gathered so
        /// far are returned without running the remaining rules.
        /// </summary>
        public List<Actions> selectReflex(Patient thisPatient, Visit thisVisit, Sample thisSample, xEngine.Framework.ILogger log, out bool hasError, bool fMsgBox=true)
        {
            hasError = false;
            PatientHelper helper = new PatientHelper();
            ReflexHelper reflexHelper = new ReflexHelper();
            List<Reflex> allReflexes = new List<Reflex>();
            actionList = new List<Actions>();

            allReflexes = reflexHelper.ReadAll();
            if (allReflexes.Count == 0) return actionList;
            
            fThisPatient = thisPatient;
            fThisVisit= thisVisit;
            fThisSample = thisSample;

            foreach (Reflex thisReflex in allReflexes)
            {
                vFunctionArgs Args = new vFunctionArgs();
                // Comments are stripped here so that ProcessReflex, which finds THEN in the text
                // it is given and strips comments again, cuts at positions that match. The
                // parenthesis check from this call is replaced by the Args that ProcessReflex
                // returns.
                string expr = RemoveComments(thisReflex.script, out Args);

                ProcessReflex(expr, out Args);
                if (!string.IsNullOrEmpty(Args.ErrorTxt as string))
                {
                    if (fMsgBox)
                        MessageBox.Show("A Reflex error occured\n" + Args.ErrorTxt, "Error");
                    else
                        log.Error("A Reflex error occured\n" + Args.ErrorTxt);
                    hasError = true;
                    return actionList;
                }
            }
            return actionList;
        }
        /// <summary>
        /// Runs selectReflex and applies its actions to the sample. Add orders a test only when the
        /// sample lacks it, Delete removes a test only when it is present, and updateSample is
        /// called once if anything changed. On error it returns hasError, which is true, before
        /// touching any order; the message was already shown or logged.
        /// </summary>
        public bool selectReflex(Patient thisPatient, Visit thisVisit, Sample thisSample, xEngine.Framework.ILogger log, bool fMsgBox=true)
        {
            bool hasError;
            List<Actions> actionList = selectReflex(thisPatient,thisVisit,thisSample, log, out hasError, fMsgBox);
            if (hasError) return hasError;
            PatientHelper helper = new PatientHelper();
            ReflexHelper reflexHelper = new ReflexHelper();
            if (actionList.Count == 0) return true;
            bool doUpdate = false;
            foreach (Actions action in actionList)
            {
                // The lookup by test id decides whether an action changes anything, so an Add for
                // an already ordered test is ignored.
                Order thisOrder = thisSample.orders.Find(o => o.o_testid.Get() == action.testid);
                if (action.action == eActions.Add)
                {
                    if (thisOrder == null)
                    {
                        helper.addSampleOrder(thisSample, action.testid);
                        doUpdate = true;
                    }
                }
                else if (action.action == eActions.Delete)
                {
                    if (thisOrder != null)
                    {
                        helper.removeSampleOrder(thisSample, action.testid);
                        doUpdate = true;
                    }
                }

            }
            if (doUpdate)
                helper.updateSample(thisSample, false);
            return true;
        }
        /// <summary>
        /// Counts occurrences of c in s by repeating IndexOf from just past the last hit; an empty
        /// string gives 0.
        /// </summary>
        private int CountChar(char c, string s)
        {
            int startPos = 0, Pos;
            int nCount = 0;
            while ((Pos = s.IndexOf(c, startPos)) != -1)
            {
                nCount++;
                startPos = Pos+1;
            }
            return nCount;

        }
        /// <summary>
        /// Appends a Varg unless one with the same vName exists and allowDuplicate is false. Every
        /// call in getVargList passes false, so names are unique in the list, and the first call's
        /// type and display text are kept.
        /// </summary>
        private void addToVlist(List<Varg> list, string name, VargType vtype, bool allowDuplicate, string rType, string item)
        {
            Varg thisArg = new Varg();
            thisArg.vName = name;
            thisArg.vType = vtype;
            thisArg.vResType = rType;
            thisArg.vDispItem = item;
            Varg iP = list.Find(v => v.vName == thisArg.vName);
            if ((!allowDuplicate) && (iP != null)) return;
            list.Add(thisArg);
        }
        /// <summary>
        /// Returns the result ids a calculation reads by resolving every non-Function name from
        /// getVargList. The calculation's own code is passed so that a self-reference counts as an
        /// error. Parse errors are not reported to the caller.
        /// </summary>
        public List<int> allResultsAvailable(CALCRESULTS thisCalc)
        {
            TestHelper helper = new TestHelper();
            List<int> allres = new List<int>();
            vFunctionArgs Args = new vFunctionArgs();
            List<Varg> vList = getVargList(thisCalc.calc, out Args, helper.returnResultCodeById(thisCalc.rsid));
            foreach (Varg thisEntry in vList)
            {
                if (thisEntry.vType == VargType.Function) continue;
                int resid = helper.returnResultIDByCode(thisEntry.vName);
                allres.Add(resid);

            }
            return allres;

        }
        /// <summary>
        /// Evaluates an interpretive-comment condition, against the values in arglist when
        /// isValidate is true or live through xFunction otherwise. It returns true only when the
        /// result's text is TRUE in any case. A non-boolean result sets ErrorTxt and returns false,
        /// and an evaluation error also returns false, with Args carrying the message.
        /// </summary>
        public bool IntCmtCondition(string condition, List<Varg> arglist, out vFunctionArgs Args, bool isValidate)
        {
            Args = new vFunctionArgs();
            if (isValidate)
                Args = validateExpression(condition, arglist);
            else
                Args = evaluateExpression(condition);

            if (Args.ErrorTxt == null || Args.ErrorTxt.ToString() == string.Empty)
            {

                // Boolean results print as True or False, so the comparison uses upper-cased text.
                // A numeric result such as 5 falls into this error branch.
                if (((Args.Result.ToString().ToUpper() != "TRUE")) && (Args.Result.ToString().ToUpper() != "FALSE"))
                {
                    Args.ErrorTxt = "Conditional does not evaluate to True or False";
                    return false;
                }
                if (Args.Result.ToString().ToUpper() == "TRUE") return true;
                return false;

            }
            return false;
        }
        /// <summary>
        /// Splits a reflex script at the first THEN, in any case. The part before it is evaluated
        /// as a condition and, only if that is true, the rest is evaluated as actions. Args ends
        /// with the condition's outcome when the condition is false or fails, and otherwise with
        /// the actions' outcome.
        /// </summary>
        private void ProcessReflex(string script, out vFunctionArgs Args)
        {
            Args = new vFunctionArgs();
            Args.Result=null;

            // The position is taken from the text as passed, before comments are stripped below.
            // It matches the stripped text only when the script holds no comments, which
            // selectReflex ensures by stripping them first.
            int iPos = script.ToUpper().IndexOf("THEN");

            if (iPos < 0)
            {
                Args.ErrorTxt = "Missing THEN";
                return;
            }

            string expression = RemoveComments(script, out Args);

            string whenExpression = expression.Substring(0, iPos);
            // Skipping 4 characters drops the THEN keyword itself.
            string thenExpression = expression.Substring(iPos + 4);

            if (evaluateCondition(whenExpression, out Args))
                evaluateActions(thenExpression, out Args);

        }
        /// <summary>
        /// Evaluates the action part, where each Order or Delete call records an action through
        /// xFunction. Returns true when ErrorTxt is null or empty; the value the actions produce is
        /// not checked.
        /// </summary>
        private bool evaluateActions(string expression, out vFunctionArgs Args)
        {
            string expr = expression.Replace("\n", "");
            Args = new vFunctionArgs();

            Args = evaluateExpression(expression);


            if (Args.ErrorTxt == null || Args.ErrorTxt.ToString() == string.Empty)
            {
                return true;
                }
            return false;

        }

        /// <summary>
        /// Evaluates a reflex condition live. Only a result reading TRUE in any case gives true.
        /// Any other non-boolean value sets an error message, so the rule stops with an error
        /// instead of being skipped quietly.
        /// </summary>
        private bool evaluateCondition(string condition, out vFunctionArgs Args)
        {
            Args = new vFunctionArgs();

            Args = evaluateExpression(condition);


            if (Args.ErrorTxt == null || Args.ErrorTxt.ToString() == string.Empty)
            {

                if (((Args.Result.ToString().ToUpper() != "TRUE")) && (Args.Result.ToString().ToUpper() != "FALSE"))
                {
                    Args.ErrorTxt = "Conditional does not evaluate to True or False";
                    return false;
                }
                if (Args.Result.ToString().ToUpper() == "TRUE") return true;
                return false;

            }
            return false;

        }
        /// <summary>
        /// Builds interpretive comment text from every entry whose condition is true, joined with
        /// line breaks, after dropping one leading line break from each text. A false condition
        /// just skips the entry. An evaluation error or a non-boolean result makes the whole method
        /// return an empty string, with Args holding the cause.
        /// </summary>
        public string makeIntCmt(List<InterpCommentDto> list_, out vFunctionArgs Args)
        {

            Args = new vFunctionArgs();
            string buildString = string.Empty;

            foreach(InterpCommentDto thisEntry in list_)
            {
                // Conditions are evaluated live through xFunction, so the fThis properties must
                // already be set. arglist is null because it is only read in validation mode.
                if (IntCmtCondition(thisEntry.ic_script, null, out Args, false))
                {
                    string nentry = thisEntry.ic_text;
                    // Environment.NewLine is CRLF on Windows, so Substring(2) removes exactly one
                    // leading line break.
                    if (nentry.IndexOf(Environment.NewLine) == 0) nentry = nentry.Substring(2);
                    if (buildString == string.Empty)
                        buildString = nentry;
                    else
                        buildString = buildString + Environment.NewLine + nentry;
                    continue;
                }
                else if (Args.Result == null || Args.Result.ToString().ToUpper() != "FALSE") 
                    return string.Empty;
            }
            return buildString;
        }
        /// <summary>
        /// Single-script form. Returns the text after the first THEN when the condition before it
        /// is true, and an empty string otherwise. With isValidate set, the condition is evaluated
        /// against the arglist values instead of the sample. A script without THEN returns an empty
        /// string with an error message.
        /// </summary>
        public string makeIntCmt(string evalText, List<Varg> arglist, out vFunctionArgs args,bool isValidate)
        {
            args = new vFunctionArgs();
            string expression = evalText;
            int iPos = expression.ToUpper().IndexOf("THEN");

            if (iPos < 0)
            {
                args.ErrorTxt = "Missing 'Then' statement";
                return string.Empty;
            }

            string whenExpression = expression.Substring(0, iPos);
            if (IntCmtCondition(whenExpression, arglist, out args, isValidate))
            {
                string nent = expression.Substring(iPos + 4);
                if (nent.IndexOf(Environment.NewLine) == 0) nent = nent.Substring(2);
                return nent;
            }

            return string.Empty;
        }

        /// <summary>
        /// Evaluates a condition with the values supplied in arglist instead of reading patient and
        /// sample data. Comments, CRLFs and tabs are removed first, and function calls are answered
        /// by xFunctionValidation from vArgList. Only ArgumentException and EvaluationException are
        /// turned into ErrorTxt; other exceptions reach the caller.
        /// </summary>
        public vFunctionArgs validateExpression(string expression, List<Varg> arglist)
        {
            int nPos = 0;
            int nPos2 = 0;

            int nLineEnd = 0;

            // A copy is kept so that retValue can read it during evaluation; arglist must not be
            // null.
            vArgList = new List<Varg>(arglist);
            while ((nPos = expression.IndexOf("//")) != -1)
            {
                nLineEnd = expression.Substring(nPos).IndexOf("\r\n");
                expression = (nLineEnd == -1) ? expression.Remove(nPos) : expression.Remove(nPos, nLineEnd);
            }
            
            while ((nPos = expression.IndexOf("/*")) != -1)
            {
                nPos2 = expression.Substring(nPos).IndexOf("*/");
                expression = expression.Remove(nPos, nPos2 + 2);
            }
            // With the line comments gone, the remaining CRLFs and tabs are removed so the script
            // is handed to the engine as one line.
            expression = expression.Replace("\r\n", "");
            expression = expression.Replace("\t", "");

            Expression e = new Expression(expression);
            e.EvaluateFunction += new EvaluateFunctionHandler(xFunctionValidation);
            Object i = null;

            vFunctionArgs Args = new vFunctionArgs();
            Args.Result = null;
            try
            {
                i = e.Evaluate();
                Args.Result = i;
                
            }
            catch (ArgumentException argE)
            {
                Args.ErrorTxt = argE.Message;
            }
            catch (EvaluationException evalE)
            {
                Args.ErrorTxt = evalE.Message;
            }
            // The handler is detached after evaluation. A new delegate for the same method and
            // target compares equal, so this removes the one added above.
            e.EvaluateFunction -= new EvaluateFunctionHandler(xFunctionValidation);
            return Args;
        }
        /// <summary>
        /// Evaluates a script live, using the same stripping as validateExpression, with calls
        /// answered by xFunction from fThisPatient, fThisVisit and fThisSample. Every exception is
        /// caught, and ErrorTxt is assigned only in those catch blocks, so callers treat a null
        /// ErrorTxt as success and then read Result.
        /// </summary>
        public vFunctionArgs evaluateExpression(string expression)
        {
            
            int nPos = 0;
            int nPos2;

            int nLineEnd = 0;
            string r=expression;

            while ((nPos = expression.IndexOf("//")) != -1)
            {
                nLineEnd = expression.Substring(nPos).IndexOf("\r\n");
                expression = (nLineEnd == -1) ? expression.Remove(nPos) : expression.Remove(nPos, nLineEnd);
            }

            while ((nPos = expression.IndexOf("/*")) != -1)
            {
                nPos2 = expression.Substring(nPos).IndexOf("*/");
                expression = expression.Remove(nPos, nPos2 + 2);
            }

            expression = expression.Replace("\r\n", "");
            expression = expression.Replace("\t", "");

            Expression e = new Expression(expression);
            
            vFunctionArgs Args = new vFunctionArgs(); 
            e.EvaluateFunction += new EvaluateFunctionHandler(xFunction);
            // Exceptions thrown inside xFunction, such as EvaluationException for an unknown test
            // in Order, surface here. Division by zero gets its own message, and anything else is
            // prefixed with the unknown-error text.
            try
            {
                object i = e.Evaluate();
                Args.Result = i;
                
            }
            catch (ArgumentException argE)
            {
                Args.ErrorTxt = argE.Message;
            }
            catch (EvaluationException evalE)
            {
                Args.ErrorTxt = evalE.Message;
            }
            catch (DivideByZeroException)
            {
                Args.ErrorTxt = "Divide By Zero";
            }
            catch (Exception ee)
            {
                Args.ErrorTxt = "Unknown calculation error\n"+ ee.Message;
            }
            e.EvaluateFunction -= new EvaluateFunctionHandler(xFunction);
            return Args;
        }

        /// <summary>
        /// Answers the script's custom function calls from the current patient, visit and sample.
        /// Result starts as an empty string, so a function whose data is missing yields an empty
        /// string, while names not handled get null. Order and Delete have a side effect: each call
        /// appends an action to actionList.
        /// </summary>
        public void xFunction(string name, FunctionArgs Args)
        {
            RaceHelper rHelper = new RaceHelper();
            PatientHelper oHelper = new PatientHelper();
            TestHelper tHelper = new TestHelper();
            int hourDiff = oHelper.returnHourDiff(this.fThisPatient.pt_dob.Get(), this.fThisSample.s_dtcollected.Get());
            // These are computed on every call, whatever function is named, from whole hours
            // between birth and collection, using 8760 hours per year, 730 per month and 24 per
            // day. Example: 26,280 hours gives 3 years, 36 months and 1,095 days, while 26,279
            // hours truncates to 2 years.
            decimal diffYears = (decimal)hourDiff / 8760;
            decimal diffMo = (decimal)hourDiff / 730;
            decimal diffDays = (decimal)hourDiff / 24;
            Args.Result = string.Empty;
            switch (name)
            {
               case "Sex":
                    Args.Result = this.fThisPatient.pt_sex.Get();
                    break;
               case "Age":

                    // Without an argument, Age() is whole years; an unknown unit leaves the empty
                    // string.
                    if (Args.Parameters.Length == 0)
                    {
                        Args.Result = Math.Truncate(diffYears).ToString();
                        break;
                    }
                    string strType = (Args.Parameters)[0].ToString();
                    switch (strType)
                    {
                        case "H":
                            Args.Result = hourDiff.ToString();
                            break;
                        case "D":
                            Args.Result = Math.Truncate(diffDays).ToString();
                            break;
                        case "M":
                            Args.Result = Math.Truncate(diffMo).ToString();
                            break;
                        case "Y":
                            Args.Result = Math.Truncate(diffYears).ToString();
                            break;
                        default:
                            break;

                    }
                    break;
                case "Race":
                    if (this.fThisPatient.pt_race.Get() == null) break;
                    Args.Result = rHelper.readRaceByID(this.fThisPatient.pt_race.Get());
                    break;
                case "DOB":
                    DateTimeHandler dHelper = new DateTimeHandler();
                    Args.Result = dHelper.convertdbDate2str(this.fThisPatient.pt_dob.Get());
                    break;
                case "Height":
                    // Height and Weight leave an empty result when the visit has no units
                    // recorded. Otherwise the stored value is converted from its recorded units to
                    // the unit named in the argument.
                    if (this.fThisVisit.v_heightunits.Get() == null) break;
                    string heightUnits = (Args.Parameters)[0].ToString();
                    Args.Result = this.fThisVisit.v_height.Get().ConvertHeight(this.fThisVisit.v_heightunits.Get(), heightUnits);
                    break;
                case "Weight":
                    Args.Result = string.Empty;
                    if (this.fThisVisit.v_weightunits.Get() == null) break;
                    string weightUnits = (Args.Parameters)[0].ToString();
                    Args.Result = this.fThisVisit.v_weight.Get().ConvertWeight(this.fThisVisit.v_weightunits.Get(), weightUnits);
                    break;
                case "OrdDoc":
                    Args.Result = string.Empty;
                    if (this.fThisSample.s_orderphysician.Get() == null) break;
                    Args.Result = oHelper.readOrdDocByID(this.fThisSample.s_orderphysician.Get());
                    break;
                case "OrdLoc":
                    Args.Result = string.Empty;
                    if (this.fThisSample.s_orderlocation.Get() == null) break;
                    Args.Result = oHelper.readOrdLocByID(this.fThisSample.s_orderlocation.Get());
                    break;
                case "Fasting":
                    Args.Result = this.fThisSample.s_fasting.Get();
                    break;
               // Rflag gives the display flag only for a result with status S or V. getValidResult
               // can also return a row with status E, which, like a missing result, yields a
               // single space.
               case "Rflag":
                    int n = tHelper.returnResultIDByCode((string)Args.Parameters[0]);
                    DResult thisResult = getValidResult(n);
                    if (thisResult != null)
                    {
                        if ((thisResult.r_status.Get() == "S") || (thisResult.r_status.Get() == "V"))
                        {
                            Args.Result = tHelper.returnDispFlag4Code(thisResult.r_refflag.Get());
                            break;
                        }
                    }

                    Args.Result = " ";
                    break;
               case "Tflag":
                    Args.Result = " ";
                    break;
                case "IsOrdered":
                    Args.Result = false;
                    int ts = tHelper.returnTestIDByCode((string)Args.Parameters[0]);
                    Order thisOrder = fThisSample.orders.Find(o => o.o_testid.Get() == ts);
                    if (thisOrder != null) Args.Result = true;
                    break;
                case "IsNotOrdered":
                    Args.Result = false;
                    int ts2 = tHelper.returnTestIDByCode((string)Args.Parameters[0]);
                    Order thisOrder2 = fThisSample.orders.Find(o => o.o_testid.Get() == ts2);
                    if (thisOrder2 == null) Args.Result = true;
                    break;
                case "Result":
                    n = tHelper.returnResultIDByCode((string)Args.Parameters[0]);
                    thisResult = getValidResult(n);
                    // A missing or empty result yields a single space rather than null.
                    if ((thisResult == null) || (thisResult.r_raw.Get() == "") || (thisResult.r_raw.Get() == null))
                    {
                        Args.Result = " ";
                        break;
                    }

                    ResultDto rsResult = tHelper.resurnResultName(n);
                    string resultType = tHelper.returnResultType(Convert.ToInt32(rsResult.rs_type));

                    // The value's type depends on the result type. N and C give a nullable decimal
                    // and A gives text. TH gives text when the value is not a number and a decimal
                    // otherwise. D gives the decimal value in both cases.
                    switch (resultType)
                    {
                        case "N":
                        case "C":
                            numericResult nres = tHelper.returnDisplayableResult(n, thisResult.r_raw.Get(), thisResult.r_refflag.Get());
                            decimal? dRes = (decimal?)nres.dResult;
                            Args.Result = dRes;
                            break;
                        case "A":
                            numericResult nres1 = tHelper.returnDisplayableResult(n, thisResult.r_raw.Get(), thisResult.r_refflag.Get());
                            Args.Result = nres1.sResult;
                            break;
                        case "TH":
                            numericResult nres2 = tHelper.returnDisplayableResult(n, thisResult.r_raw.Get(), thisResult.r_refflag.Get());
                            if (nres2.notNumber == true)
                                Args.Result = nres2.sResult;
                            else
                                Args.Result = nres2.dResult;
                            break;
                        case "D":
                            numericResult nres3 = tHelper.returnDisplayableResult(n, thisResult.r_raw.Get(), thisResult.r_refflag.Get());
                            if (nres3.notNumber == true)
                                Args.Result = nres3.dResult;
                            else
                                Args.Result = nres3.dResult;
                            break;
                        case "T":
                        case "I":
                        case "P":
                            Args.Result = " ";
                            break;
                        default:
                            break;


                    }
                    break;
                // Ln is the natural logarithm via Math.Log. getVargList does not scan for Ln(, so
                // it adds no entry there.
                case "Ln":
                    Args.Result = Math.Log(Convert.ToDouble((Args.Parameters)[0]));
                    break;

                // Order and Delete look up the test code and throw EvaluationException when it
                // does not exist. Otherwise they append an action carrying the test id and return
                // true, so the call yields a value inside the THEN expression.
                case "Order":
                    TestsDto tData = tHelper.readTestData((string)Args.Parameters[0]);
                    if (tData == null)
                        throw new EvaluationException("Cannot find Test");
                    Actions thisAction = new Actions();
                    thisAction.action = eActions.Add;
                    thisAction.testid = tData.ts_id.Value;
                    actionList.Add(thisAction);
                    Args.Result = true;
                    break;

                case "Delete":
                    TestsDto tData1 = tHelper.readTestData((string)Args.Parameters[0]);
                    if (tData1 == null)
                        throw new EvaluationException("Cannot find Test");
                    Actions thisAction1 = new Actions();
                    thisAction1.action = eActions.Delete;
                    thisAction1.testid = tData1.ts_id.Value;
                    actionList.Add(thisAction1);
                    Args.Result = true;
                    break;

                // Names not listed above, Dflag among them, yield null.
                default:
                    Args.Result = null;
                    break;

            }
        }
        /// <summary>
        /// Actions requested by Order and Delete during evaluation. selectReflex replaces the list
        /// before running its rules and returns it afterwards. Any other evaluation whose script
        /// calls Order or Delete also appends here.
        /// </summary>
        private List<Actions> actionList = new List<Actions>();
        /// <summary>
        /// One requested change: whether to add or remove the test with id testid.
        /// </summary>
        public class Actions
        {
            public eActions action { get; set; }
            public int testid { get; set; }
        }
        public enum eActions
        {
            None,
            Add,
            Delete
        }
        public enum eArgType
        {
            Function,
            Operator,
            Text,
            Value,
            Arithmetic
        }
        /// <summary>
        /// Returns the first row for the result id whose status is S, V or E, or null when there is
        /// none; rows with other statuses are passed over.
        /// </summary>
        private DResult getValidResult(int nres)
        {
            var results = fThisSample.resultList.FindAll(r => r.r_rsid.Get() == nres);
            foreach (DResult thisResult in results)
            {
                if ((thisResult.r_status.Get() != "S") && (thisResult.r_status.Get() != "V") && (thisResult.r_status.Get() != "E"))
                {
                    continue;
                }
                return thisResult;
            }
            return null;
        }

        /// <summary>
        /// Returns the supplied vValue for the entry called name in vArgList. The name must be
        /// present, because a missing entry leaves thisArg null.
        /// </summary>
        private object retValue(string name)
        {

            Varg thisArg = vArgList.Find(v => v.vName == name);
            return thisArg.vValue;
        }
        /// <summary>
        /// Validation counterpart of xFunction: instead of reading patient data, each function
        /// returns the value supplied for it in vArgList. Most functions are looked up by their own
        /// name, so arglist must hold entries named Sex, Age and so on. Result and IsOrdered are
        /// looked up by their first argument, the result or test code. Names not listed leave
        /// Args.Result unset.
        /// </summary>
        public void xFunctionValidation(string name, FunctionArgs Args)
        {
            switch (name)
            {
                case "Sex":
                    Args.Result = retValue("Sex");
                    break;
                case "Race":
                    Args.Result = retValue("Race");
                    break;
                case "OrdDoc":
                    Args.Result = retValue("OrdDoc");
                    break;
                case "OrdLoc":
                    Args.Result = retValue("OrdLoc");
                    break;
                case "Age":
                    Args.Result = retValue("Age");
                    break;
                case "DOB":
                    Args.Result = retValue("DOB");
                    break;
                case "Fasting":
                    Args.Result = retValue("Fasting");
                    break;
                case "Height":
                    Args.Result = retValue("Height");
                    break;
                case "Weight":
                    Args.Result = retValue("Weight");
                    break;
                case "Rflag":
                    Args.Result = retValue("Rflag");
                    break;
                case "Dflag":
                    Args.Result = retValue("Dflag");
                    break;
                case "Result":
                    Args.Result = retValue((string)Args.Parameters[0]);
                    break;
                case "IsOrdered":
                    Args.Result = retValue((string)Args.Parameters[0]);
                    break;

            }
        }
    }
}
