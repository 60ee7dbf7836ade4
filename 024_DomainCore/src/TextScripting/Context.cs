/*
 * Plain holder pairing store information with a screen identifier.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.TextScripting;

public class Context
{
    public StoreInfo StoreInfo { get; set; }

    public Guid ScreenId { get; set; }
}
