using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        /// <summary>
        /// Обновление имени шаблона и типа данных для переменных, у которых в качестве типа данных используется модуль, который будет переименован
        /// </summary>
        /// <param name="dbContext">Контекст БД</param>
        /// <param name="equipmentReplacedNames">Информация по переименованному модулю</param>
        /// <param name="folderInfo">Информация по полным именам папок и идентификаторам родительских папок</param>
        /// <param name="changes">Информация по изменениям</param>
        private static async Task<List<VariableEntity>> GetUpdatedVariableEntitiesAsync(DbContext dbContext,
            EquipmentRenameInfo equipmentReplacedNames, VariableFoldersFullNameInfo folderInfo, ChangeInfoCollection changes, CancellationToken cancellationToken)
        {
            // The trailing dot makes the prefix match whole segments only. With OldName "Pump",
            // "Pump.Valve" matches but "Pump2.Valve" does not.
            var oldFolderNameSearchString = $"{equipmentReplacedNames.OldName}.";
            var variableEntitiesToUpdate = new List<VariableEntity>();

            // Обновление имени шаблона и типа данных для переменных, у которых в качестве типа данных используется модуль
            await dbContext.Set<VariableEntity>()
                .AsNoTracking()
                .Where(v => v.DataType.StartsWith(oldFolderNameSearchString))
                .ForEachAsync(entity =>
                {
                    #region Обновление типа данных/шаблона, формирование списка идентификаторов для информации об изменении
                    // Segments after the module name are re-attached to the new module name. For
                    // "Pump.Valve" with NewName "Motor", the path is built from "Motor" and
                    // "Valve".
                    var item = entity.DataType.Substring(oldFolderNameSearchString.Length);
                    {
                        // Поле DataType хранит информацию по всему пути к шаблону данных
                        entity.DataType = equipmentReplacedNames.NewName.AppendObjectName(item);

                        var parentFolderName = string.Empty;
                        var parentIds = new List<Guid>();
                        if (entity.ParentId != null)
                            parentIds.Add(entity.ParentId.Value);
                        // Skips the root id when it equals the parent id, so the same id is not
                        // listed twice.
                        if (entity.RootParentId != null && entity.RootParentId != entity.ParentId)
                            parentIds.Add(entity.RootParentId.Value);
                        if (entity.FolderId != null)
                        {
                            // folderInfo must contain an entry for every FolderId a matched
                            // variable refers to.
                            var folderFullNameInfo = folderInfo[entity.FolderId.Value];
                            parentFolderName = folderFullNameInfo.FullName;
                            parentIds.AddRange(folderFullNameInfo.ParentIds);
                            // The folder's own id is added after its ancestor ids.
                            parentIds.Add(entity.FolderId.Value);
                        }
                        // A variable with no folder, or with an empty folder name, is reported by
                        // its bare name.
                        var fullName = string.IsNullOrEmpty(parentFolderName) ? entity.Name : parentFolderName.AppendObjectName(entity.Name);
                        var change = new ChangeInfo(ObjectType.Variable, null, entity.UniqueId, fullName).WithParents(parentIds);
                        // Only DataType is reported as changed.
                        change.PropertyFullNames.Add(nameof(Variable.DataType));
                        changes.Add(ChangeType.PropertyChanged, change);
                        variableEntitiesToUpdate.Add(entity);
                    }
                    #endregion
                }, cancellationToken).ConfigureAwait(false);

            // The caller saves these entities. Nothing is written to the database here.
            return variableEntitiesToUpdate;
        }
    }
}
