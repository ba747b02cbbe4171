/*
 * Event arguments that carry an error text and a result, both typed as object so any value fits.
 */
using System;

namespace peldaBex
{
    public class vFunctionArgs : EventArgs
    {
        object errorTxt;
        public object ErrorTxt
        {
            get { return errorTxt; }
            set { errorTxt = value; }
        }
        object result;
        public object Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
