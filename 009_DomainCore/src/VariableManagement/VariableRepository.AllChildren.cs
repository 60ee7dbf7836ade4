/*
 * Streams variables from a source sequence, binding each one to this repository before handing it
 * on, after first awaiting a type information lookup. Because the method is an async iterator,
 * none of its body runs until the caller first calls MoveNextAsync, and trace lines mark the start
 * and end of each phase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;
using StoreInfoRepositories = Domain.Core.Common.StoreInfoRepositories;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        private async IAsyncEnumerable<Variable> GetVariableAllChildren(
            IAsyncEnumerable<Variable> variablesWithAllChildren,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            Trace.TraceInformation($"[{DateTime.Now}]Getting typeInfos...");
            // Runs once per enumeration, on the first MoveNextAsync, and must finish before any
            // variable is yielded.
            var typeInfos = await TypeDatabase.GetAllTypeInfo(
                "ctEIP",
                new IECSignature[]
                {
                    new AnyTagNameSignature()
                });
            Trace.TraceInformation($"[{DateTime.Now}]typeInfos completed.");

            Trace.TraceInformation($"[{DateTime.Now}]Acquire all _variableItemAllChildren.");

            await using (var enumerator = variablesWithAllChildren.GetAsyncEnumerator())
            {
                while (await enumerator.MoveNextAsync())
                {
                    var variable = enumerator.Current;
                    // Binding happens before the yield, so the consumer receives each variable
                    // already registered with this repository.
                    variable.RegisterRepository(this);
                    yield return variable;
                }
            }

            Trace.TraceInformation($"[{DateTime.Now}]All _variableItemAllChildren acquired.");
        }
    }
}
