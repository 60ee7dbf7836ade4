/*
 * Keeps a slide master screen's slider and its previous and next switches in step with the screens
 * and folders of its folder. The slider's "ContentIdList" holds child screen ids in slide order.
 * Its "NumberOfContent" holds the list length and its "SlideNumber" holds the 1-based current
 * position. Most members read or rewrite that list through indexed property paths such as
 * "ContentIdList.2". Converting the master screen to a parent adds the switches and applies the
 * folder's "Slide.ShowSwitch" setting to their visibility, while converting it to a child removes
 * them. Changing away from Slide navigation removes the slider and switches and inserts a content
 * display. It then passes the folder children and the current slide's id to a Blank, Left or Icon
 * modifier.
 */
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
    internal class SlideModifier : MasterScreenModifier
    {
        public SlideModifier(MasterScreen masterScreen, StoreInfo storeInfo, IPropertyObjectFactory propertyObjectFactory)
            : base(masterScreen, storeInfo, propertyObjectFactory)
        {}

        /// <summary>
        /// Rebuilds the list from scratch in the given order and then sets "NumberOfContent" to the
        /// item count. An empty input leaves an empty list and a count of zero.
        /// </summary>
        public void UpdateAllContentIdList(IList<PropertyObject> slideFolderItems)
        {
            Initialize();
            int index = 0;
            foreach (var slide in slideFolderItems)
            {
               // Each index equals the current list length, so AddInContentIdList always takes its
               // append branch here.
               AddChildItem(slide, index++);
            }
            GetSlider().SetValue("NumberOfContent", slideFolderItems.Count);
        }

        /// <summary>
        /// Only records the child's "ScreenID" in the id list and creates no screen objects, so the
        /// returned change collection is always empty.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection AddChildItem(PropertyObject childItem, int index)
        {
            if (childItem == null) throw Exceptions.ArgumentNull(nameof(childItem));
            if (childItem.Type != ObjectType.Screen && childItem.Type != ObjectType.Folder)
                throw Exceptions.ArgumentInvalid("childItem", "object type should be screen or folder");
            AddInContentIdList((int)childItem.GetValue("ScreenID"), index);
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        /// <summary>
        /// A new element holding 1 is added or inserted first, and then overwritten with id through
        /// the "ContentIdList.&lt;n&gt;" path. An index that is negative or not below the count
        /// appends; otherwise the id is inserted there, so index 1 in [10, 20] gives [10, id, 20].
        /// </summary>
        private void AddInContentIdList(int id, int index = -1)
        {
            var slider = GetSlider();
            var list= (IListProperty) slider.GetValue("ContentIdList");

            if (index < 0 || index >= list.Count)
            {
                list.Add(1);
                slider.SetValue($"{"ContentIdList"}.{list.Count - 1}", id);
                return;
            }
            list.Insert(index, 1);
            slider.SetValue($"{"ContentIdList"}.{index}", id);
        }
        /// <summary>
        /// Removes only the first entry equal to id and leaves the list unchanged when id is
        /// absent. The loop breaks right after RemoveRange, so enumeration does not continue over
        /// the modified list.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection RemoveChildItem(int id)
        {
            var list = (IListProperty)GetSlider().GetValue("ContentIdList");
            int index = -1;
            foreach (var item in list)
            {
                index++;
                if (item.GetValue().Equals(id))
                {
                    list.RemoveRange(index, 1);
                    break;
                }
            }
        
            return ScreenNavigationChangeInfoCollection.Empty;
        }

        /// <summary>
        /// Each switch is created only when absent, so a repeated call adds nothing. Each switch
        /// that is added is reported as an Add change under the master screen's id, and visibility
        /// is then taken from "Slide.ShowSwitch".
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsParent()
        {
            var changeCollection = CreateChanges();

            var mainScreen = GetMainScreen();
            var prevSwitch = GetPrevSwitch();
            if (prevSwitch == null)
            {
                prevSwitch = SystemObjectFactory.CreatePrevSlideSwitch(PropertyObjectFactory);
                mainScreen.Children.Add(prevSwitch);
                changeCollection.Add(ChangeType.Add, 
                    new ChangeInfo(prevSwitch.Type, prevSwitch.SubType, prevSwitch.UniqueId, prevSwitch.Name, MasterScreen.UniqueId), 
                    prevSwitch);
            }

            var nextSwitch = GetNextSwitch();
            if (nextSwitch == null)
            {
                nextSwitch = SystemObjectFactory.CreateNextSlideSwitch(PropertyObjectFactory);
                mainScreen.Children.Add(nextSwitch);
                changeCollection.Add(ChangeType.Add, new ChangeInfo(nextSwitch.Type, nextSwitch.SubType, nextSwitch.UniqueId, nextSwitch.Name, MasterScreen.UniqueId), nextSwitch);
            }
            SetPrevNextVisibility();
            return changeCollection;
        }

        /// <summary>
        /// As a child, the master screen loses its prev and next switches, with one Delete change
        /// for each switch that existed.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsChild()
        {
            var changeCollection = CreateChanges();
            changeCollection.AddRange(RemoveNextAndPrevSwitches());
  
            return changeCollection;
        }

        /// <summary>
        /// Empties "ContentIdList" in place; when the property is null nothing happens.
        /// </summary>
        private void Initialize()
        {
            var slider = GetSlider();
            ((IListProperty) slider.GetValue("ContentIdList"))?.RemoveRange(0, ((IListProperty) slider.GetValue("ContentIdList")).Count);
        }

        /// <summary>
        /// Each switch is removed and reported only if present, so the result holds zero, one or
        /// two Delete changes.
        /// </summary>
        private ScreenNavigationChangeInfoCollection RemoveNextAndPrevSwitches()
        {
            var changeCollection = CreateChanges();
            var mainScreen = GetMainScreen();
            var nextSwitch = GetNextSwitch();
            if (nextSwitch != null)
            {
                mainScreen.Children.Remove(nextSwitch);
                changeCollection.Add(ChangeType.Delete, new ChangeInfo(nextSwitch.Type, nextSwitch.SubType, nextSwitch.UniqueId, nextSwitch.Name, MasterScreen.UniqueId), nextSwitch);
            }

            var prevSwitch = GetPrevSwitch();
            if (prevSwitch == null) return changeCollection;

            mainScreen.Children.Remove(prevSwitch);
            changeCollection.Add(ChangeType.Delete, new ChangeInfo(prevSwitch.Type, prevSwitch.SubType, prevSwitch.UniqueId, prevSwitch.Name, MasterScreen.UniqueId), prevSwitch);
            return changeCollection;
        }

        /// <summary>
        /// The slider and the switches are found by fixed full names under the main screen. Callers
        /// treat a null switch as absent but assume the slider exists.
        /// </summary>
        private PropertyObject GetSlider()
        {
            return MasterScreen.Children["_MainScreen.Blank1.F1"];
        }

        private PropertyObject GetNextSwitch()
        {
            return MasterScreen.Children["_MainScreen.S_Next"];
        }

        private PropertyObject GetPrevSwitch()
        {
            return MasterScreen.Children["_MainScreen.S_Prev"];
        }

        /// <summary>
        /// Only a change to "Slide.ShowSwitch" has an effect; other non-empty names are ignored.
        /// </summary>
        public override void ModifyOnScreensFolderPropertyChange(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyName));

            if (propertyName != $"{"Slide"}.{"ShowSwitch"}") return;
            SetPrevNextVisibility();
        }

        /// <summary>
        /// A switch whose "Visibility" holds a BindingValue is skipped, so its binding is not
        /// overwritten. Otherwise ShowSwitch true writes 0 and false writes 1. The folder value
        /// must be a bool or the cast throws.
        /// </summary>
        private void SetPrevNextVisibility()
        {
            var nextSwitch = GetNextSwitch();
            var showSwitch = (bool)MasterScreen.RootScreensFolder.GetValue($"{"Slide"}.{"ShowSwitch"}");
            if (nextSwitch != null && !(nextSwitch.GetValue("Visibility") is BindingValue))
                nextSwitch.SetValue("Visibility", showSwitch ? 0 : 1);

            var prevSwitch = GetPrevSwitch();
            if (prevSwitch == null) return;
            if (prevSwitch.GetValue("Visibility") is BindingValue) return;
            prevSwitch.SetValue("Visibility", showSwitch ? 0 : 1);
        }

        /// <summary>
        /// Rewrites only the first entry equal to oldId, addressing it by the item's Name in the
        /// property path. When no entry matches, nothing changes.
        /// </summary>
        public override void ModifyOnChangeId(int newId, int oldId)
        {
            var slider = GetSlider();
            var list = slider.GetValue("ContentIdList") as IListProperty;
            if (list == null) return;
            foreach (var item in list.Where(item => item.GetValue().Equals(oldId)))
            {
                slider.SetValue($"{"ContentIdList"}.{item.Name}", newId);
                return;
            }
        }

        /// <summary>
        /// Moves an id by removing its first occurrence and then inserting it at newIndex. With
        /// [10, 20, 30], moving 10 to index 1 gives [20, 30] and then [20, 10, 30]. An out-of-range
        /// newIndex appends the id instead.
        /// </summary>
        public override void ModifyChildIndex(int newIndex, int childId)
        {
            RemoveChildItem(childId);
            AddInContentIdList(childId, newIndex);
        }
        
        /// <summary>
        /// Shifts every id by changeIdsBy; with 5, [1, 2] becomes [6, 7].
        /// </summary>
        public override void UpdateAllNavigationIDs(int changeIdsBy)
        {
            var slider = GetSlider();
            var list = slider.GetValue("ContentIdList") as IListProperty;
            if (list == null) return;
            foreach (var item in list)
            {
                var currentValue = (int)item.GetValue();
                slider.SetValue($"{"ContentIdList"}.{item.Name}", currentValue + changeIdsBy);
            }
        }

        /// <summary>
        /// Also refreshes "NumberOfContent" from the list length. "SlideNumber" is 1-based, so ids
        /// [10, 20, 30] with initialScreenId 20 give 2. When the id is not in the list,
        /// "SlideNumber" keeps its old value.
        /// </summary>
        internal void UpdateCurrentIndex(int initialScreenId)
        {
            var slider = GetSlider();
            var list = (IListProperty)slider.GetValue("ContentIdList");
            slider.SetValue("NumberOfContent", list.Count);
            var unit = 0;
            
            foreach (var item in list)
            {
                unit++;
                if (item.GetValue().Equals(initialScreenId))
                {
                    slider.SetValue("SlideNumber", unit);
                    return;
                }
            }
        }

        public override void ModifyOnChangeInitialScreenId(int id)
        {
            UpdateCurrentIndex(id);
        }

        /// <summary>
        /// Switching to Slide changes nothing, and Left or Icon rebuild the screen as that type.
        /// Blank rebuilds it as Blank, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
        {
            switch (toType)
            {
                case NavigationType.Left:
                case NavigationType.Icon:
                    return ChangeSlideToLeftOrIconNavigation(toType, parentNavigationType, folderChildren);
                case NavigationType.Blank:
                    return ChangeSlideToBlankNavigation();
                case NavigationType.Slide:
                    return ScreenNavigationChangeInfoCollection.Empty;
                default:
                    throw new global::System.ArgumentOutOfRangeException(nameof(toType), toType, null);
            }
        }

        /// <summary>
        /// The "F1" slider is removed from the blank grid without a change entry; only the switch
        /// removals are reported.
        /// </summary>
        private ScreenNavigationChangeInfoCollection RemoveSlideNavigationSpecificObjects()
        {
            var blank = GetBlankGrid();
            var slider = blank.Children["F1"];
            blank.Children.Remove(slider);

            return RemoveNextAndPrevSwitches();
        }

        /// <summary>
        /// The initial id must be read before the slider is removed, because GetInitialId reads the
        /// slider's list. The Blank modifier receives that id after the master screen type is set
        /// to Blank.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeSlideToBlankNavigation()
        {
            var changeCollection = CreateChanges();

            var id = GetInitialId();
            var changes = RemoveSlideNavigationSpecificObjects();
            changeCollection.AddRange(changes);
            var conDisplay = SystemObjectFactory.CreateContentDisplayOrSlideContentDisplay(PropertyObjectFactory, NavigationType.Blank);
            GetBlankGrid().Children.Insert(0, conDisplay);
            MasterScreen.MasterScreenType = NavigationType.Blank;

            new BlankModifier(MasterScreen, StoreInfo, PropertyObjectFactory)
                .ModifyOnChangeInitialScreenId(id);
            return changeCollection;
        }

        private ScreenNavigationChangeInfoCollection ChangeSlideToLeftOrIconNavigation(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
        {
            var changeCollection = CreateChanges();

            // remove next switch, prev switch and slider

            var newLeftGridSubTree = toType switch
            {
                NavigationType.Left => SystemObjectFactory.CreateLeftGridWithStackPanel(PropertyObjectFactory),
                NavigationType.Icon => SystemObjectFactory.CreateScrollViewerWithUniformGrid(PropertyObjectFactory),
                _ => throw Exceptions.ArgumentInvalid(nameof(toType), "only Left and Icon is supported"),
            };
            // Read before RemoveSlideNavigationSpecificObjects, which removes the slider this id
            // comes from.
            var id = GetInitialId();
            var changes = RemoveSlideNavigationSpecificObjects();
            changeCollection.AddRange(changes );
            GetMainScreen().Children.Add(newLeftGridSubTree);
            var conDisplay = SystemObjectFactory.CreateContentDisplayOrSlideContentDisplay(PropertyObjectFactory, toType);
            GetBlankGrid().Children.Insert(0, conDisplay);
            MasterScreen.MasterScreenType = toType;

            IMasterScreenModifier modifier = toType switch
            {
                NavigationType.Left => new LeftModifier(MasterScreen, StoreInfo, PropertyObjectFactory),
                NavigationType.Icon => new IconModifier(MasterScreen, StoreInfo, PropertyObjectFactory),
                _ => throw Exceptions.ArgumentInvalid(nameof(toType), "only Left and Icon is supported"),
            };

            // The new modifier receives each folder child at its position, then the saved initial
            // id. It is converted as a child when the parent's navigation type equals the new
            // type, and as a parent otherwise. All changes, starting with the switch removals, are
            // gathered in one collection.
            var index = 0;
            foreach (var child in folderChildren)
            {
                var changeInfo = modifier.AddChildItem(child, index++);
                changeCollection.AddRange(changeInfo);
            }
            modifier.ModifyOnChangeInitialScreenId(id);
            var change = parentNavigationType == toType
                   ? modifier.ConvertMasterScreenAsChild()
                   : modifier.ConvertMasterScreenAsParent();
            changeCollection.AddRange(change);
            return changeCollection;
        }

        /// <summary>
        /// Maps the 1-based "SlideNumber" to its id, so SlideNumber 2 in [10, 20, 30] gives 20.
        /// When SlideNumber exceeds the list length, the result is -1.
        /// </summary>
        private int GetInitialId()
        {
            var slider = GetSlider();
            var currentSlide = (int)slider.GetValue("SlideNumber");
            var list = (IListProperty) slider.GetValue("ContentIdList");
            if (list.Count < currentSlide) return -1;
            return (int)list[currentSlide-1].GetValue();
        }
    }
}
