/*
 * Untyped message envelope holding a type string, an identifier, a Context and an object payload.
 */
using System;

namespace Domain.Core.TextScripting;

public class TextScriptMessage
{
    public string MessageType { get; set; }

    public Guid Id { get; set; }

    public Context Context { get; set; }

    public object Payload { get; set; }
}
