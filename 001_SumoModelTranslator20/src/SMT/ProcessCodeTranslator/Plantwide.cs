/*
 * Declares a plantwide expression kind and a connection endpoint naming a process unit, port and
 * pipe. It also declares an event aggregator contract that publishes SumoEvent messages and
 * subscribes or unsubscribes handlers per message type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Ionic.Zip;
using ProcessCodeReader;
using ProcessCodeLexer;
using SumoModelTranslator20;
using Utl;
using XlIRApi;
using static System.String;
using static ProcessCodeLexer.Constants.Expansion;

namespace SMT.ProcessCodeTranslator
{
    public enum PlantwideExpressionType
    {
        Sum
    }
}

namespace ProcessCodeTranslator
{
    internal struct ConnectionNode
    {
        internal string Pu;
        internal string Port;
        internal string Pipe;
    }

    public interface IAggregateEvents
    {
        void Publish<T>(T message) where T : SumoEvent;
        void Subscribe<T>(Action<T> action) where T : SumoEvent;
        void Unsubscribe<T>(Action<T> action) where T : SumoEvent;
    }
}
