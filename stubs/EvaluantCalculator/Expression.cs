// Stand-in for Evaluant.Calculator (the old NCalc expression evaluator, not served). Parsing and
// evaluation are handed on to NCalcSync; this keeps the old surface the callers use: an
// EvaluateFunction event whose handlers get the already evaluated parameter values, a settable
// Result, and EvaluationException for parse and evaluation errors.
using System;

namespace Evaluant.Calculator
{
    public delegate void EvaluateFunctionHandler(string name, FunctionArgs args);

    public class FunctionArgs : EventArgs
    {
        private object m_result;

        public object[] Parameters { get; set; } = new object[0];

        public bool HasResult { get; private set; }

        public object Result
        {
            get { return m_result; }
            set
            {
                m_result = value;
                HasResult = true;
            }
        }
    }

    public class EvaluationException : ApplicationException
    {
        public EvaluationException(string message) : base(message)
        {
        }

        public EvaluationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class Expression
    {
        private readonly string m_expression;

        public event EvaluateFunctionHandler EvaluateFunction;

        public Expression(string expression)
        {
            if (expression == null || expression.Trim() == string.Empty)
                throw new ArgumentException("Expression can't be empty", "expression");
            m_expression = expression;
        }

        /// <summary>
        /// Evaluates the expression. The handlers get each function call with its parameters
        /// already evaluated; a call no handler gives a result for is left to NCalc's built-in
        /// functions. An exception thrown by a handler comes out unchanged, any other error of
        /// parsing or evaluation as EvaluationException.
        /// </summary>
        public object Evaluate()
        {
            Exception handlerError = null;
            NCalc.Expression e = new NCalc.Expression(m_expression);
            e.EvaluateFunction += (name, ncArgs) =>
            {
                EvaluateFunctionHandler handlers = EvaluateFunction;
                if (handlers == null)
                    return;
                try
                {
                    object[] values = new object[ncArgs.Parameters.Count];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = ncArgs.Parameters.Evaluate(i);
                    FunctionArgs args = new FunctionArgs { Parameters = values };
                    handlers(name, args);
                    if (args.HasResult)
                        ncArgs.Result = args.Result;
                }
                catch (Exception ex)
                {
                    if (handlerError == null)
                        handlerError = ex;
                    throw;
                }
            };
            try
            {
                return e.Evaluate();
            }
            catch (Exception ex)
            {
                if (handlerError != null)
                    throw handlerError;
                throw new EvaluationException(ex.Message, ex);
            }
        }
    }
}
