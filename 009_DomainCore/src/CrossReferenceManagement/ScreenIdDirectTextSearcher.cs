/*
 * Streams text matches for a screen-ID search as cross-reference results. SearchAsync reads the
 * screen folder id from the search scope and loads the navigation objects under it. It fetches
 * each object's property object and yields direct-text matches from those properties. It then
 * loads the script sections of each screen entry's master screen and yields script matches tagged
 * with the screen name. Nothing runs until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// 画面IDの文字列検索を行うクラスです。
    /// </summary>
    internal class ScreenIdDirectTextSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;

        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="storeInfo">接続情報</param>
        /// <param name="sourceInfoProviderFactory">ソース情報提供者ファクトリ</param>
        /// <param name="appEnvService">アプリケーション開発環境サービス</param>
        /// <param name="serviceFactory">サービスファクトリ</param>
        /// <param name="conditionChecker">条件チェッカー</param>
        public ScreenIdDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IServiceFactory serviceFactory, IConditionChecker conditionChecker) : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.ScreenId)
        {
            // A missing factory fails here, at construction, rather than on the first search.
            this._serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        /// <summary>
        /// 非結合検索を実行します。
        /// </summary>
        /// <param name="searchInfo">非結合検索情報</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>非結合参照情報</returns>
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Only the first scope entry whose target is ScreenId is used; any later ScreenId
            // entries are ignored.
            var screenFolderId = searchInfo.ScopeParameters.FirstOrDefault(x => x.TargetScope == TargetScope.ScreenId)?.TargetId;

            // With no ScreenId scope the sequence ends empty, before any service is requested.
            if (!screenFolderId.HasValue)
            {
                yield break;
            }

            var screenService = this._serviceFactory.GetService<IScreenDesignService>();
            // The id is converted with the invariant culture and passed as a one-element list, so
            // only this folder's objects are returned.
            var screenFolder = screenService.GetNavigationObjectByIds(new List<int>() { Convert.ToInt32(screenFolderId, System.Globalization.CultureInfo.InvariantCulture) }, NavigationRootFolderType.Screen);

            var propertyList = new List<PropertyObject>();
            foreach (var item in screenFolder.Select(x => x.Value))
            {
                // Property objects are awaited one at a time, in the order the navigation objects
                // were returned.
                propertyList.Add(await screenService.GetPropertyObjectAsync(item.UniqueId, item.ObjectType, cancellationToken).ConfigureAwait(false));
            }

            // All property matches are yielded before any script match.
            foreach (var item in NonBindingSearchHelper.GetDirectTextSearchResult(BelleRoDataPath, propertyList, searchInfo.SearchText, searchInfo.IsCaseSensitive))
            {
                yield return item;
            }

            // スクリプトのスクリーン名検索を追加
            foreach (var screenFolderItem in screenFolder)
            {
                if (screenFolderItem.Value is ScreenFolderInfo screenInfo)
                {
                    // A script service is requested per screen, keyed by the store info and that
                    // screen's master screen id.
                    var section = await this._serviceFactory.GetService<IScriptService>(this.StoreInfo, screenInfo.MasterScreenId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);
                    var screenNameResult = NonBindingSearchHelper.SearchScriptProperty(section, screenInfo.MasterScreenId, searchInfo.SearchText, searchInfo.IsCaseSensitive, screenInfo.Name);
                    foreach (var item in screenNameResult)
                    {
                        // A cancelled token ends the sequence here without throwing, but only
                        // between script results.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            yield break;
                        }

                        yield return item;
                    }
                }
            }
        }
    }
}
