/*
 * Declares the e-mail contract: a client set up through Initialize, optionally with an
 * eMailServer, and then handed DSQueue items, plus a callback that reports each item's outcome;
 * eMailException carries e-mail failures.
 */
using System;

namespace peldaBex
{
    public class eMailException : Exception
    {
        public eMailException()
        {
        }

        public eMailException(string message)
            : base(message)
        {
        }

        public eMailException(string message, Exception inner)
            : base(message, inner) { }
    }

    public interface IClientEmail
    {
        void Initialize();
        void Initialize(eMailServer server_);
        void eMailStream(DSQueue que);
    }

    public interface IClienteMailCallBack
    {
        void OnEmailSent(DSQueue que); // e-mail ok
        void OnEmailError(DSQueue que, string message); // e-mail error
    }
}
