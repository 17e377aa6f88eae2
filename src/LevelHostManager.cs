/*
 * Moves every element tied to one level (oldLevel) onto another (newLevel), deletes oldLevel, and
 * keeps element heights by folding the elevation difference into each element's offset, all inside
 * one Revit transaction. RehostManager drives the run: it collects elements whose level parameters
 * point at oldLevel and ungroups the model groups involved. It then sets aside family instances
 * hosted on affected walls, rehosts everything by element kind, deletes the level, retries the
 * elements whose first level change failed, and rebuilds the groups. The steps share state through
 * static fields. newLevel must be set by the caller, oldLevel is set during collection, and
 * elevationDiff is set in RehostElements and read by every later step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

namespace LevelManager
{
    /// <summary>
    /// A static class holding all per-run state in static fields, so only one run at a time can use
    /// it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public static class LevelHostManager
    {
        /// <summary>
        /// The level being removed. GetElementsHostedAtLevel overwrites it, and its Id is the value
        /// that the filters and SetLevelParameterLoop match on.
        /// </summary>
        public static Level oldLevel;
        /// <summary>
        /// The target level. Nothing in this class assigns it, so it must be set before
        /// RehostManager runs.
        /// </summary>
        public static Level newLevel;
        /// <summary>
        /// oldLevel.Elevation minus newLevel.Elevation. Adding it to an offset measured from
        /// oldLevel gives the offset from newLevel that keeps the same absolute height.
        /// </summary>
        private static double elevationDiff;
        /// <summary>
        /// Elements whose level change failed in the first pass. RehostLockedElements retries them
        /// after oldLevel is deleted and then empties the list.
        /// </summary>
        private static List<Element> LockedElements = new List<Element>();
        /// <summary>
        /// Maps a tagged group type name to the member ids of a group that was ungrouped.
        /// RegroupElements rebuilds one group per entry.
        /// </summary>
        private static Dictionary<string, List<ElementId>> ModelGroups = new Dictionary<string, List<ElementId>>();


        /// <summary>
        /// The order of steps matters. Groups are broken up before rehosting, walls move before the
        /// instances they host, the level is deleted before locked elements are retried, and groups
        /// are rebuilt last.
        /// </summary>
        public static void RehostManager()
        {
            // A run that threw was rolled back, and the entries it left behind are stale.
            LockedElements.Clear();
            ModelGroups.Clear();
            using (Transaction transaction = new Transaction(DocInfo.Doc, "Level Manager: Deletar nível"))
            {
                transaction.Start();
                FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                // The preprocessor is installed before any change, so failures raised by every
                // step and sub-transaction below pass through EditGroupWarning.
                failureHandlingOptions.SetFailuresPreprocessor(new EditGroupWarning());
                transaction.SetFailureHandlingOptions(failureHandlingOptions);

                // Passing true ungroups model groups, which uses sub-transactions and so needs the
                // transaction started above. Group instances are removed from the returned list.
                List<ElementId> hostedElements = GetElementsHostedAtLevel(oldLevel, true);
                // Must run before RehostElements. It removes wall-hosted instances from
                // hostedElements so they are handled after their walls move.
                List<ElementId> elementsHostedAtWalls = GetInstancesHostedAtWalls(hostedElements);
                RehostElements(hostedElements);
                // Runs after RehostElements because it reads the elevationDiff that RehostElements
                // sets.
                RehostInstancesHostedAtWalls(elementsHostedAtWalls);
                DocInfo.Doc.Delete(oldLevel.Id);

                // Retried after the deletion. An element that no longer exists raises
                // InvalidObjectException there and is skipped.
                RehostLockedElements();
                RegroupElements();
                transaction.Commit();
            }
        }


        /// <summary>
        /// Also sets oldLevel as a side effect. With ungroupModelGroups false it only queries the
        /// document.
        /// </summary>
        public static List<ElementId> GetElementsHostedAtLevel(Level selectedLevel, bool ungroupModelGroups)
        {
            oldLevel = selectedLevel;
            var elementsByParameter = GetElementsByParameter(oldLevel);
            // The collector result is copied into a List because later steps remove ids from it.
            List<ElementId> hostedElements = elementsByParameter.ToList();

            if (ungroupModelGroups)
            {
                UngroupAndCollectElements(hostedElements);
            }

            return hostedElements;
        }

        /// <summary>
        /// Builds one equality rule per parameter below and ORs them. An element is collected if
        /// any of these 15 parameters holds the level's id, including top or upper-level parameters
        /// such as ROOF_UPTO_LEVEL_PARAM.
        /// </summary>
        private static ICollection<ElementId> GetElementsByParameter(Level selectedLevel)
        {
            List<BuiltInParameter> levelParams = new List<BuiltInParameter>
            {
                BuiltInParameter.LEVEL_UP_TO_LEVEL,
                BuiltInParameter.MULTISTORY_STAIRS_REF_LEVEL,
                BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM,
                BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM,
                BuiltInParameter.FAMILY_LEVEL_PARAM,
                BuiltInParameter.SCHEDULE_LEVEL_PARAM,
                BuiltInParameter.LEVEL_PARAM,
                BuiltInParameter.ROOM_UPPER_LEVEL,
                BuiltInParameter.ROOF_BASE_LEVEL_PARAM,
                BuiltInParameter.ROOF_CONSTRAINT_LEVEL_PARAM,
                BuiltInParameter.ROOF_UPTO_LEVEL_PARAM,
                BuiltInParameter.STAIRS_BASE_LEVEL_PARAM,
                BuiltInParameter.STAIRS_RAILING_BASE_LEVEL_PARAM,
                BuiltInParameter.RBS_START_LEVEL_PARAM,
                BuiltInParameter.WALL_BASE_CONSTRAINT
            };

            List<ElementFilter> elementFilters = new List<ElementFilter>();
            foreach (var builtInParameter in levelParams)
            {
                elementFilters.Add(CreateParameterFilter(builtInParameter, selectedLevel));
            }

            var logicalOrFilter= new LogicalOrFilter(elementFilters);
           
            FilteredElementCollector elementCollector = new FilteredElementCollector(DocInfo.Doc);
            // Element types are excluded, so only placed instances can match.
            var elementsByParameter = elementCollector
                .WhereElementIsNotElementType()
                .WherePasses(logicalOrFilter)
                .ToElementIds();

            return elementsByParameter;
        }

        private static ElementParameterFilter CreateParameterFilter(BuiltInParameter parameter, Level selectedLevel)
        {
            // A built-in parameter is addressed by an ElementId made from its integer enum value.
            ParameterValueProvider provider = new ParameterValueProvider(new ElementId((int)parameter));
            FilterNumericRuleEvaluator rule = new FilterNumericEquals();
            // The rule compares the parameter's stored ElementId with the level's id using numeric
            // equality.
            FilterRule filterRule = new FilterElementIdRule(provider, rule, selectedLevel.Id);
            return new ElementParameterFilter(filterRule);
        }

        /// <summary>
        /// Each group is ungrouped in its own sub-transaction. Dictionary.Add would throw on a
        /// repeated key, but keys carry the group instance id and CollectModelGroups removes
        /// duplicates, so each group yields a distinct key.
        /// </summary>
        private static void UngroupAndCollectElements(List<ElementId> hostedElements)
        {
            List<ElementId> modelGroupsIds = CollectModelGroups(hostedElements);

            foreach (ElementId modelGroupId in modelGroupsIds)
            {
                var modelGroup = DocInfo.Doc.GetElement(modelGroupId) as Group;
                var groupName = DefineGroupName(modelGroup);

                using (var t = new SubTransaction(DocInfo.Doc))
                {
                    t.Start();
                    // The member ids returned here are what RegroupElements later passes to
                    // NewGroup.
                    ModelGroups.Add(groupName, modelGroup.UngroupMembers().ToList());
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt(i) never shifts an unvisited entry. A group
        /// instance is recorded and removed, so RehostElements never sees a group that ungrouping
        /// will remove. A group member stays in the list and only its GroupId is recorded.
        /// </summary>
        private static List<ElementId> CollectModelGroups(List<ElementId> hostedElements)
        {
            List<ElementId> groupIds = new List<ElementId>();

            for (int i = hostedElements.Count - 1; i >= 0; i--)
            {
                var elem = DocInfo.Doc.GetElement(hostedElements[i]);

                ElementId groupId;
                if (elem.Category.Id == new ElementId(BuiltInCategory.OST_IOSModelGroups))
                {
                    groupId = elem.Id;
                    if (!groupIds.Contains(groupId))
                    {
                        groupIds.Add(groupId);
                    }
                    hostedElements.RemoveAt(i);
                }
                else
                {
                    // Members of a group are kept for rehosting, so their group is recorded to be
                    // broken up first.
                    if (elem.GroupId != ElementId.InvalidElementId)
                    {
                        groupId = elem.GroupId;

                        if (!groupIds.Contains(groupId))
                        {
                            groupIds.Add(groupId);
                        }
                    }
                }
            }

            return groupIds;
        }

        /// <summary>
        /// Appends " (#itC&lt;group id&gt;)" to the group type name and replaces an earlier tag
        /// instead of stacking tags. Example: type "Kitchen" with id 12345 gives "Kitchen
        /// (#itC12345)". Type "Kitchen (#itC999)" has the tag at index 8, Substring(0, 7) gives
        /// "Kitchen", and the result is again "Kitchen (#itC12345)".
        /// </summary>
        private static string DefineGroupName(Group modelGroup)
        {
            string toAppend = " (#itC" + modelGroup.Id.ToString() + ")";
            string groupName = modelGroup.GroupType.Name;

            if (groupName.Contains("(#itC"))
            {
                int index = groupName.LastIndexOf("(#itC");
                // index - 1 also drops the space that precedes the tag.
                string baseName = groupName.Substring(0, index - 1);
                return baseName + toAppend;
            }
            else
            {
                return groupName + toAppend;
            }
        }

        /// <summary>
        /// Scans every family instance in the project, not only the collected ones, so instances
        /// whose host wall moves are caught even if they do not reference oldLevel themselves.
        /// Doors and windows are left out of the scan, so any collected doors or windows stay in
        /// hostedElements and go through RehostDoorOrWindow.
        /// </summary>
        private static List<ElementId> GetInstancesHostedAtWalls(List<ElementId> hostedElements)
        {
            List<ElementId> wallsIds = GetWallsFromElementIdList(hostedElements);
            List<ElementId> elementsInProject = GetAllFamilyInstances();

            List<ElementId> elementsHostedAtWalls = new List<ElementId>();

            // With no affected walls there is nothing to match, so the project-wide scan is
            // skipped.
            if (wallsIds.Count > 0 && elementsInProject.Count > 0)
            {
                foreach (ElementId elementInProject in elementsInProject)
                {
                    var familyInstance = DocInfo.Doc.GetElement(elementInProject) as FamilyInstance;

                    if (familyInstance.Host != null)
                    {
                        if (wallsIds.Contains(familyInstance.Host.Id))
                        {
                            elementsHostedAtWalls.Add(elementInProject);
                            // Removing an id that is not in hostedElements leaves the list
                            // unchanged.
                            hostedElements.Remove(elementInProject);
                        }
                    }
                }
            }

            return elementsHostedAtWalls;
        }

        /// <summary>
        /// Curtain wall panels are treated as walls, so instances hosted on them are also set
        /// aside.
        /// </summary>
        private static List<ElementId> GetWallsFromElementIdList(List<ElementId> hostedElements)
        {
            List<ElementId> wallsIds = new List<ElementId>();
            foreach (ElementId elementId in hostedElements)
            {
                var element = DocInfo.Doc.GetElement(elementId);

                if (element.Category.Id == new ElementId(BuiltInCategory.OST_Walls)
                    || element.Category.Id == new ElementId(BuiltInCategory.OST_CurtainWallPanels))
                {
                    wallsIds.Add(elementId);
                }
            }

            return wallsIds;
        }

        private static List<ElementId> GetAllFamilyInstances()
        {
            FilteredElementCollector collector = new FilteredElementCollector(DocInfo.Doc);
            var finstancesId =
                collector
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .Where(elem =>
                        elem.Category.Id != new ElementId(BuiltInCategory.OST_Doors) &&
                        elem.Category.Id != new ElementId(BuiltInCategory.OST_Windows))
                    .Select(elem => elem.Id)
                    .ToList();

            return finstancesId;
        }

        /// <summary>
        /// Each instance is handled on its own. The level change is committed in a sub-transaction
        /// before the offset is read and shifted.
        /// </summary>
        private static void RehostInstancesHostedAtWalls(List<ElementId> elementsHostedAtWalls)
        {
            if (elementsHostedAtWalls.Count > 0)
            {
                foreach (ElementId elementHostedAtWalls in elementsHostedAtWalls)
                {
                    var element = DocInfo.Doc.GetElement(elementHostedAtWalls);
                    bool levelChanged;

                    using (var t = new SubTransaction(DocInfo.Doc))
                    {
                        t.Start();
                        // The level is changed first, and only if it was oldLevel. Then the free
                        // host offset is read and shifted by elevationDiff.
                        levelChanged = SetLevelParameterLoop(element);
                        t.Commit();
                    }

                    double offsetValue = GetOffsetValue(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);

                    // The offset shifts only when a parameter actually changed from oldLevel. An
                    // instance found through its host wall that sits on another level keeps its
                    // offset.
                    if (levelChanged && offsetValue != double.MaxValue)
                    {
                        SetOffsetParameter(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, elevationDiff + offsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatch order matters. HostObject and FamilyInstance are tested before category checks,
        /// and Opening last. An element matching no branch is left unchanged.
        /// </summary>
        private static void RehostElements(List<ElementId> elementIds)
        {
            // Example: oldLevel at 10 and newLevel at 4 give elevationDiff 6. A floor 1 above
            // oldLevel gets offset 7 from newLevel, and it stays at 11 in both cases.
            elevationDiff = oldLevel.Elevation - newLevel.Elevation;

            foreach (ElementId id in elementIds)
            {
                var element = DocInfo.Doc.GetElement(id);

                if (element is HostObject)
                {
                    RehostHostObject(element);
                }
                else if (element is FamilyInstance)
                {
                    RehostFamilyInstance(element);
                }
                else if (element.Category.Id == new ElementId(BuiltInCategory.OST_Levels))
                {
                    RehostDependentLevel(element);
                }
                else if (element.Category.Id == new ElementId(BuiltInCategory.OST_Stairs)
                    || element.Category.Id == new ElementId(BuiltInCategory.OST_Ramps))
                {
                    RehostStairOrRamp(element);
                }
                else if (element.Category.Id == new ElementId(BuiltInCategory.OST_StairsRailing)
                        || element.Category.Id == new ElementId(BuiltInCategory.OST_Railings))
                {
                    RehostRailing(element);
                }
                else if (element is Opening) // Shaft and Wall openings
                {
                    RehostWall(element);
                }
            }
        }

        /// <summary>
        /// Routes by concrete class. A HostObject matching none of these classes is left unchanged.
        /// </summary>
        private static void RehostHostObject(Element element)
        {
            if (element is CeilingAndFloor)
            {
                RehostFloor(element);
            }
            else if (element is FootPrintRoof)
            {
                RehostFootPrintRoof(element);
            }
            else if (element is ExtrusionRoof)
            {
                RehostExtrusionRoof(element);
            }
            else if (element is MEPCurve)
            {
                RehostMEPCurve(element);
            }
            else if (element is Wall)
            {
                RehostWall(element);
            }
        }

        /// <summary>
        /// Picks the height-offset parameter by floor kind and reads it before the level changes.
        /// Sloped floors only get the new level and keep their offset, while flat ones are shifted
        /// by elevationDiff.
        /// </summary>
        private static void RehostFloor(Element floor)
        {
            BuiltInParameter offsetParam;
            double offset;

            if (floor is Ceiling)
            {
                offsetParam = BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM;
                offset = GetOffsetValue(floor, offsetParam);
            }
            else if (floor is BuildingPad)
            {
                offsetParam = BuiltInParameter.BUILDINGPAD_HEIGHTABOVELEVEL_PARAM;
                offset = GetOffsetValue(floor, offsetParam);
            }
            else
            {
                offsetParam = BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM;
                offset = GetOffsetValue(floor, offsetParam);
            }

            if (HasSlope(floor))
            {
                SetLevelParameter(floor, BuiltInParameter.LEVEL_PARAM);
            }
            else
            {
                SetLevelParameter(floor, BuiltInParameter.LEVEL_PARAM);

                if (offset != double.MaxValue)
                {
                    SetOffsetParameter(floor, offsetParam, elevationDiff + offset);
                }
            }
        }

        /// <summary>
        /// Reports a slope only when ROOF_SLOPE exists and is nonzero, so a floor without that
        /// parameter counts as flat.
        /// </summary>
        private static bool HasSlope(Element floor)
        {
            Parameter parameter = floor.get_Parameter(BuiltInParameter.ROOF_SLOPE);
            return parameter != null && parameter.AsDouble() != 0;
        }

        /// <summary>
        /// Chooses the cut-off path when only the roof's cut-off level is oldLevel and its base
        /// level is elsewhere. In every other case the base moves to newLevel.
        /// </summary>
        private static void RehostFootPrintRoof(Element roof)
        {
            var baseLevelParam = roof.get_Parameter(BuiltInParameter.ROOF_BASE_LEVEL_PARAM);
            var cutOffLevelParam = roof.get_Parameter(BuiltInParameter.ROOF_UPTO_LEVEL_PARAM);
            var cutOffLevelElementId = cutOffLevelParam.AsElementId();

            if (cutOffLevelElementId != null && 
                cutOffLevelElementId == oldLevel.Id &&
                 baseLevelParam.AsElementId() != oldLevel.Id)
            {
                RehostByCutOffLevel(roof, baseLevelParam, cutOffLevelParam);
            }
            else
            {
                RehostByBaseLevel(roof, baseLevelParam, cutOffLevelParam);
            }
        }

        /// <summary>
        /// Pins the cut-off to the roof's own base level instead of newLevel and adds oldLevel's
        /// height above that base to the offset. Example: base at 0, oldLevel at 10 and cut-off
        /// offset 1 give a cut-off on the base level with offset 11.
        /// </summary>
        private static void RehostByCutOffLevel(Element roof, Parameter baseLevelParam, Parameter cutOffLevelParam)
        {
            double offset = GetOffsetValue(roof, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM);

            cutOffLevelParam.Set(baseLevelParam.AsElementId());

            Level baseLevel = DocInfo.Doc.GetElement(baseLevelParam.AsElementId()) as Level;
            // Measured from the base level, because the cut-off now hangs from that level instead
            // of from oldLevel.
            double offsetRoofDefinedByHeight = oldLevel.Elevation - baseLevel.Elevation;

            if (offset != double.MaxValue)
            {
                SetOffsetParameter(roof, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM, offsetRoofDefinedByHeight + offset);
            }
        }
        /// <summary>
        /// Moves the base to newLevel and shifts the base offset by elevationDiff. If a cut-off
        /// level is set, it is moved to newLevel too, and its offset absorbs the cut-off level's
        /// height above newLevel.
        /// </summary>
        private static void RehostByBaseLevel(Element roof, Parameter baseLevelParam, Parameter cutOffLevelParam)
        {
            double offsetBaseLevel = GetOffsetValue(roof, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM);

            baseLevelParam.Set(newLevel.Id);

            if (offsetBaseLevel != double.MaxValue)
            {
                SetOffsetParameter(roof, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM,
                    elevationDiff + offsetBaseLevel);
            }

            if(cutOffLevelParam.AsElementId() != ElementId.InvalidElementId)
            {
                double offsetCutOffLevel = GetOffsetValue(roof, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM);

                // Read after the base was set at the top of this method, so baseLevel is newLevel
                // here. Example: newLevel at 4 and a cut-off level at 12 with offset 0 give a
                // cut-off offset of 8, which keeps the cut-off at 12.
                var baseLevel = DocInfo.Doc.GetElement(baseLevelParam.AsElementId()) as Level;
                var cutOffLevel = DocInfo.Doc.GetElement(cutOffLevelParam.AsElementId()) as Level;
                double offsetDiffCutBase = cutOffLevel.Elevation - baseLevel.Elevation;


                cutOffLevelParam.Set(newLevel.Id);

                if (offsetCutOffLevel != double.MaxValue)
                {
                    SetOffsetParameter(roof, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM, offsetDiffCutBase + offsetCutOffLevel);
                }
            }
        }

        /// <summary>
        /// Moves the extrusion roof's constraint level and shifts the constraint offset by
        /// elevationDiff. The offset is read before the level changes.
        /// </summary>
        private static void RehostExtrusionRoof(Element roof)
        {
            double offsetExtrusionEnd = GetOffsetValue(roof, BuiltInParameter.ROOF_CONSTRAINT_OFFSET_PARAM);

            SetLevelParameter(roof, BuiltInParameter.ROOF_CONSTRAINT_LEVEL_PARAM);

            if (offsetExtrusionEnd != double.MaxValue)
            {
                SetOffsetParameter(roof, BuiltInParameter.ROOF_CONSTRAINT_OFFSET_PARAM, elevationDiff + offsetExtrusionEnd);
            }
        }

        /// <summary>
        /// Only the start level is changed. No offset is adjusted for MEP curves.
        /// </summary>
        private static void RehostMEPCurve(Element MEPCurve)
        {
            SetLevelParameter(MEPCurve, BuiltInParameter.RBS_START_LEVEL_PARAM);
        }

        /// <summary>
        /// Also used for Opening elements by RehostElements.
        /// </summary>
        private static void RehostWall(Element wall)
        {
            // 1. Clear the top constraint (changing the wall level can otherwise delete walls indirectly)
            Parameter topLevelParam = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
            if (topLevelParam.AsElementId() != null && !topLevelParam.IsReadOnly)
                topLevelParam.Set(ElementId.InvalidElementId);

            // 2. Set the base constraint to the new level and adjust the base offset
            double baseOffset = GetOffsetValue(wall, BuiltInParameter.WALL_BASE_OFFSET);
            SetLevelParameter(wall, BuiltInParameter.WALL_BASE_CONSTRAINT);
            if (baseOffset != double.MaxValue)
                SetOffsetParameter(wall, BuiltInParameter.WALL_BASE_OFFSET, elevationDiff + baseOffset);
        }

        /// <summary>
        /// A level is collected when its LEVEL_UP_TO_LEVEL points at oldLevel. That reference is
        /// cleared, not moved to newLevel.
        /// </summary>
        private static void RehostDependentLevel(Element element)
        {
            var param = element.get_Parameter(BuiltInParameter.LEVEL_UP_TO_LEVEL);
            if (!param.IsReadOnly) param.Set(ElementId.InvalidElementId);
        }

        private static void RehostStairOrRamp(Element element)
        {
            // 1. Clear the top level (changing the level can otherwise delete elements indirectly)
            Parameter topLevelParam = element.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM);
            if (topLevelParam.AsElementId() != null && !topLevelParam.IsReadOnly)
                topLevelParam.Set(ElementId.InvalidElementId);

            // 2. Set the base level to the new level and adjust the base offset
            double baseOffset = GetOffsetValue(element, BuiltInParameter.STAIRS_BASE_OFFSET);
            SetLevelParameter(element, BuiltInParameter.STAIRS_BASE_LEVEL_PARAM);
            if (baseOffset != double.MaxValue)
                SetOffsetParameter(element, BuiltInParameter.STAIRS_BASE_OFFSET, elevationDiff + baseOffset);
        }

        /// <summary>
        /// Only railings without a host are moved and shifted. A hosted railing is left unchanged.
        /// </summary>
        private static void RehostRailing(Element element)
        {
            Railing railing = element as Railing;

            if (!railing.HasHost)
            {
                double offset = GetOffsetValue(element, BuiltInParameter.STAIRS_RAILING_HEIGHT_OFFSET);
                SetLevelParameter(element, BuiltInParameter.STAIRS_RAILING_BASE_LEVEL_PARAM);
                if (offset != double.MaxValue)
                    SetOffsetParameter(element, BuiltInParameter.STAIRS_RAILING_HEIGHT_OFFSET, elevationDiff + offset);
            }
        }

        /// <summary>
        /// IsTwoLevelBased is tested before the door and window categories. Any instance with both
        /// base and top level parameters takes the two-level path whatever its category.
        /// </summary>
        private static void RehostFamilyInstance(Element element)
        {
            ElementId catId = element.Category.Id;
            if (catId == new ElementId(BuiltInCategory.OST_Columns) ||
                catId == new ElementId(BuiltInCategory.OST_StructuralColumns))
            {
                RehostColumn(element);
            }
            else if (catId == new ElementId(BuiltInCategory.OST_StructuralFraming))
            {
                RehostStructuralFraming(element);
            }
            else if (IsTwoLevelBased(element))
            {
                RehostTwoLevelBasedFamily(element);
            }
            else if (catId == new ElementId(BuiltInCategory.OST_Doors) ||
                     catId == new ElementId(BuiltInCategory.OST_Windows))
            {
                RehostDoorOrWindow(element);
            }
            else
            {
                RehostOtherFamilyInstance(element);
            }
        }

        /// <summary>
        /// Both ends move to newLevel, and each offset is measured from the column's actual base
        /// level. Example: base at 10, top at 14, newLevel at 4 and offsets 0 give
        /// baseElevationDiff 6, a top offset of 6+4+0=10 (still at 14) and a base offset of 6
        /// (still at 10).
        /// </summary>
        private static void RehostColumn(Element column)
        {
            double columnBaseOffset = GetOffsetValue(column, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
            double columnTopOffset = GetOffsetValue(column, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);

            Level baseLevel = DocInfo.Doc.GetElement(column.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM).AsElementId()) as Level;
            Level topLevel = DocInfo.Doc.GetElement(column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).AsElementId()) as Level;
            double baseToTopOffset = topLevel.Elevation - baseLevel.Elevation;
            // The base need not be on oldLevel, so its shift is measured from its own level.
            double baseElevationDiff = baseLevel.Elevation - newLevel.Elevation;

            SetLevelParameter(column, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
            SetLevelParameter(column, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
            var familyInstance = column as FamilyInstance;

            // Offsets are adjusted only when both were present. Slanted columns get the new levels
            // but keep their offsets.
            if (columnBaseOffset != double.MaxValue && columnTopOffset != double.MaxValue)
            {
                if (!familyInstance.IsSlantedColumn)
                {
                    // The order depends on direction. When baseElevationDiff is positive, the top
                    // offset is raised first so the top never drops below the base. When it is
                    // zero or negative, the base moves first.
                    if (baseElevationDiff > 0)
                    {
                        SetOffsetParameter(column, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM,
                                                                    baseElevationDiff + baseToTopOffset + columnTopOffset);
                        SetOffsetParameter(column, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM,
                                                                    baseElevationDiff + columnBaseOffset);
                    }
                    else
                    {
                        SetOffsetParameter(column, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM,
                                                                    baseElevationDiff + columnBaseOffset);
                        SetOffsetParameter(column, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM,
                                                                    baseElevationDiff + baseToTopOffset + columnTopOffset);
                    }
                }
            }
        }

        /// <summary>
        /// If no writable parameter held oldLevel, or setting it failed, the framing is queued for
        /// the retry after the level is deleted.
        /// </summary>
        private static void RehostStructuralFraming(Element structFraming)
        {
            if (!SetLevelParameterLoop(structFraming))
            {
                LockedElements.Add(structFraming);
            }

        }

        /// <summary>
        /// Example: base on a level at 10 with offset 0, top on a level at 14 with offset 0, and
        /// newLevel at 4 give offsets 6 and 10.
        /// </summary>
        private static void RehostTwoLevelBasedFamily(Element element)
        {
            double baseOffset = GetOffsetValue(element, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
            double topOffset = GetOffsetValue(element, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
            // Both ends move to newLevel, so each offset absorbs its own level's height above it.
            Level baseLevel = DocInfo.Doc.GetElement(element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM).AsElementId()) as Level;
            Level topLevel = DocInfo.Doc.GetElement(element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).AsElementId()) as Level;

            SetLevelParameter(element, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
            SetLevelParameter(element, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);

            if (baseOffset != double.MaxValue && topOffset != double.MaxValue)
            {
                SetOffsetParameter(element, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, baseLevel.Elevation - newLevel.Elevation + baseOffset);
                SetOffsetParameter(element, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, topLevel.Elevation - newLevel.Elevation + topOffset);
            }
        }

        /// <summary>
        /// When the host is not the level, only the level changes. When it is the level, the sill
        /// height also shifts by elevationDiff, read before the level change.
        /// </summary>
        private static void RehostDoorOrWindow(Element doorOrWindow)
        {
            if (HasHostParameter(doorOrWindow))
            {
                SetLevelParameterLoop(doorOrWindow);
            }
            else
            {
                double offsetDoorWindow = GetOffsetValue(doorOrWindow, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
                SetLevelParameterLoop(doorOrWindow);

                if (offsetDoorWindow != double.MaxValue)
                {
                    SetOffsetParameter(doorOrWindow, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, elevationDiff + offsetDoorWindow);
                }
            }
        }

        /// <summary>
        /// The offset is read before the level change. It is shifted only when the change
        /// succeeded, and otherwise the element is queued for the retry.
        /// </summary>
        private static void RehostOtherFamilyInstance(Element element)
        {
            double offset = GetOffsetValue(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);

            if (SetLevelParameterLoop(element))
            {
                if (offset != double.MaxValue)
                {
                    SetOffsetParameter(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, elevationDiff + offset);
                }
            }
            else
            {
                LockedElements.Add(element);
            }
        }

        /// <summary>
        /// True when HOST_ID_PARAM exists and its text does not contain oldLevel's name. A host
        /// described by the level's name counts as no host, so the sill height gets shifted.
        /// </summary>
        private static bool HasHostParameter(Element element)
        {
            Parameter hostParameter = element.get_Parameter(BuiltInParameter.HOST_ID_PARAM);
            return hostParameter != null && !hostParameter.AsString().Contains(oldLevel.Name);
        }

        /// <summary>
        /// An instance counts as two-level based when it has both base and top level parameters,
        /// whatever their values.
        /// </summary>
        private static bool IsTwoLevelBased(Element element)
        {
            Parameter baseLevelParam = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
            Parameter topLevelParam = element.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);

            return baseLevelParam != null && topLevelParam != null;
        }

        /// <summary>
        /// Changes only the first writable ElementId parameter that holds oldLevel.Id and returns
        /// the result of that Set. It returns false when no parameter holds oldLevel.
        /// </summary>
        private static bool SetLevelParameterLoop(Element element)
        {
            foreach (Parameter p in element.Parameters)
            {
                if (p.StorageType != StorageType.ElementId || p.IsReadOnly)
                    continue;

                if (p.AsElementId() == oldLevel.Id)
                {
                    return p.Set(newLevel.Id);
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing, without reporting, when the parameter is missing or read-only.
        /// </summary>
        private static void SetLevelParameter(Element element, BuiltInParameter levelBuiltInParameter)
        {
            var param = element.get_Parameter(levelBuiltInParameter);

            if (param != null && !param.IsReadOnly)
            {
                param.Set(newLevel.Id);
            }
        }

        /// <summary>
        /// Returns double.MaxValue as a sentinel for a missing parameter. Every caller tests for it
        /// before writing an offset.
        /// </summary>
        private static double GetOffsetValue(Element element, BuiltInParameter builtInParam)
        {
            var param = element.get_Parameter(builtInParam);
            if (param != null)
                return param.AsDouble();
            else return double.MaxValue;
        }

        /// <summary>
        /// Callers pass the parameter they just read with GetOffsetValue, and only when that read
        /// was not the sentinel, so the parameter exists here.
        /// </summary>
        private static void SetOffsetParameter(Element element, BuiltInParameter offsetBuiltInParam, double offsetValue)
        {
            var param = element.get_Parameter(offsetBuiltInParam);

            if (!param.IsReadOnly && param != null)
            {
                param.Set(offsetValue);
            }
        }

        /// <summary>
        /// Runs after oldLevel is deleted, so it does not look for oldLevel.Id. It writes newLevel
        /// into the first writable level parameter from a fixed list. elevationDiff was cached
        /// earlier, so the offset math does not need oldLevel. Each element has its own try, so one
        /// that no longer exists does not stop the rest.
        /// </summary>
        private static void RehostLockedElements()
        {
            if (LockedElements.Count > 0)
            {
                for (int i = LockedElements.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        var element = LockedElements[i];
                        var catId = element.Category.Id;

                        // Framing gets only the level. Other elements also get their free host
                        // offset shifted when a level parameter was written.
                        if (catId == new ElementId(BuiltInCategory.OST_StructuralFraming))
                        {
                            FindAndSetLevelParameterLoop(element);
                        }
                        else
                        {
                            double offsetValue = GetOffsetValue(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);

                            if (FindAndSetLevelParameterLoop(element))
                            {
                                if (offsetValue != double.MaxValue)
                                {
                                    SetOffsetParameter(element, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, elevationDiff + offsetValue);
                                }

                            }
                        }
                    }
                    catch (InvalidObjectException)
                    {
                    }
                }

                // Emptied after the retry, so the next run starts with no queued elements.
                LockedElements.Clear();
            }
        }

        /// <summary>
        /// Tries the parameters in the listed order and writes newLevel to the first one that
        /// exists and is writable. It returns true once it has called Set and does not check Set's
        /// result. It returns false when none qualify.
        /// </summary>
        private static bool FindAndSetLevelParameterLoop(Element element)
        {
            List<BuiltInParameter> levelParams = new List<BuiltInParameter>
            {
                BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM,
                BuiltInParameter.FAMILY_LEVEL_PARAM,
                BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM,
                BuiltInParameter.SCHEDULE_LEVEL_PARAM,
                BuiltInParameter.LEVEL_PARAM
            };

            foreach (BuiltInParameter builtInParameter in levelParams)
            {
                var param = element.get_Parameter(builtInParameter);

                if (param != null && !param.IsReadOnly)
                {
                    param.Set(newLevel.Id);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each recorded member list becomes a new group in its own sub-transaction, and the
        /// group's type is renamed to the tagged key. The key carries the old group id, so each
        /// rebuilt group gets its own type name.
        /// </summary>
        private static void RegroupElements()
        {
            if (ModelGroups.Count > 0)
            {
                foreach (string nameGroupType in ModelGroups.Keys)
                {
                    using (var t = new SubTransaction(DocInfo.Doc))
                    {
                        t.Start();
                        var newGroup = DocInfo.Doc.Create.NewGroup(ModelGroups[nameGroupType]);
                        newGroup.GroupType.Name = nameGroupType;
                        t.Commit();
                    }
                }

                // The count shown to the user is the number of groups rebuilt in this run. The
                // dictionary is cleared right after it is read.
                WarningDuplicatedGroups(ModelGroups.Count);
                ModelGroups.Clear();
            }
        }
        /// <summary>
        /// Shows a Portuguese message saying how many groups were duplicated to keep the model
        /// intact. The singular wording is used only when the count is 1.
        /// </summary>
        private static void WarningDuplicatedGroups(int numOfGroups)
        {
            string groupDifinitions;
            if (numOfGroups == 1)
            {
                groupDifinitions = "grupo foi duplicado para";
            }
            else
            {
                groupDifinitions = "grupos foram duplicados para";
            }

            TaskDialog.Show("Warning", $"Aviso: {numOfGroups} " + groupDifinitions + System.Environment.NewLine +
                "garantir a integridade do modelo.", TaskDialogCommonButtons.Ok);
        }
    }
}
