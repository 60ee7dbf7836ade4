using System;
using System.Collections.Generic;
using System.Linq;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// The extensions a host gives a screen editor (through ScreenEditorControl.Extensions), looked
  /// up by type; for example the <see cref="EditorCommands"/> and an <see cref="UndoRedoStackProvider"/>.
  /// </summary>
  public class EditorExtensions : IEditorExtensions
  {
    private readonly IList<IEditorExtension> _extensions;

    public EditorExtensions(params IEditorExtension[] extensions)
    {
      _extensions = extensions ?? throw new ArgumentNullException(nameof(extensions));
    }

    /// <summary>
    /// The first extension of the type wins.
    /// </summary>
    public T GetExtension<T>()
      where T : class, IEditorExtension
      => _extensions.OfType<T>().FirstOrDefault();
  }
}
