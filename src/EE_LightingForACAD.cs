/*
 * Adds two AutoCAD commands that draw electrical single-line schemes and a specification table
 * from a configuration file the user picks. Both commands first import the drawing C:\eel\EEL.dwg
 * into the active database, so that its block definitions and table styles can be looked up by
 * name. They then load a LightingVar object through My_IO_DLL.LoadConfiguration and ask for an
 * insertion point. The od command walks scheme.oneBox in several passes inside one transaction,
 * placing each box 300 units below the previous one and filling block attributes by tag. The sp
 * command turns scheme.compliteSpecification into wrapped rows through Specification and
 * mySplitFunction, which measure text with a System.Drawing font to break long cell text across
 * several table rows. A nested IExtensionApplication registers an assembly-resolve handler that
 * hands back assemblies already loaded in the domain.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;

using EE_LightingVarDLL;
using EE_LigtingVarIO;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using OpenFileDialog = Autodesk.AutoCAD.Windows.OpenFileDialog;

namespace EE_LightingForACAD
{
    /// <summary>
    /// Holds the two command handlers and the text-wrapping helpers. All members are static apart
    /// from the nested MyApp, so the commands share no instance state.
    /// </summary>
    public class EE_LightingForACAD
    {
        /// <summary>
        /// Registers the method as the AutoCAD command od. The whole scheme is built inside one
        /// transaction, so it appears in the drawing only if that transaction reaches Commit at the
        /// end.
        /// </summary>
        [CommandMethod("od")]
        public static void AddBlockTest()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // The block source path is fixed. Both commands check it before doing anything else
            // and stop with a message if the file is absent.
            string blockfileName = "C:\\eel\\EEL.dwg";
            if (!File.Exists(blockfileName))
            { ed.WriteMessage("\nОтсутствует файл источника баз блоков! Работа прекращена."); return; }

            // blockdb is the active drawing's database. It receives both the imported block and
            // every entity drawn later.
            Database blockdb = doc.Database;

            try
            {
                // The imported drawing becomes a block definition named after the file name
                // without its extension, for example EEL for this path.
                string blockname = SymbolUtilityServices.GetSymbolNameFromPathName(blockfileName, "dwg");

                // The side database is built without a default drawing and is disposed once the
                // block is copied, so only the inserted copy stays in the active drawing.
                using (Database tempdb = new Database(false, true))
                {
                    tempdb.ReadDwgFile(blockfileName, FileShare.Read, true, ""); // Read the DWG into a side database
                    bool isAnnotative = tempdb.AnnotativeDwg; // save for comparison
                    // The later lookups such as bt[blockToInsert] depend on this import bringing
                    // the source drawing's block definitions into the current database. If Insert
                    // throws, the catch below ends the command.
                    ObjectId blkdefid = blockdb.Insert(blockname, tempdb, false); // Add the block table record from the other drawing to this database

                    // The new block definition is reopened only when the source drawing is
                    // annotative. It is then changed in its own short transaction that sets its
                    // Annotative state to False.
                    if (isAnnotative)
                    {
                        Transaction trans = blockdb.TransactionManager.StartTransaction();
                        using (trans)
                        {
                            // tranfer the annotation setting from the block being copied to the block table record
                            BlockTableRecord blkDef = (BlockTableRecord)trans.GetObject(blkdefid, OpenMode.ForWrite);
                            blkDef.Annotative = AnnotativeStates.False;

                            trans.Commit();
                        }
                    }

                    doc.Editor.WriteMessage("\nФайл источника баз блоков загружен.");
                }
            }
            catch (System.Exception ex)
            { ed.WriteMessage("\nОшибка загрузки файла источника блоков\": {0} - работа прекращена.", ex.Message); return; }

            // The dialog filters on the bin extension and opens on a folder. Cancelling it ends
            // the command quietly with nothing drawn.
            OpenFileDialog dlg = new OpenFileDialog("Выберите файл с однолинейными схемами", null, "bin", "ExcelFileToLink", OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder);
            DialogResult fileResult = dlg.ShowDialog();
            if (fileResult != DialogResult.OK) return;
            string filename = dlg.Filename;

            My_IO_DLL io = new My_IO_DLL();
            // This empty LightingVar is replaced by the loaded one. If loading throws, the command
            // reports the message and returns before any geometry is created.
            LightingVar scheme = new LightingVar();
            try
            {
                scheme = io.LoadConfiguration(filename);
            }
            catch (System.Exception ex)
            { ed.WriteMessage("\nОшибка загрузки файла однолинейной схемы\": {0} - работа прекращена.", ex.Message); return; }

            //Запрос основных параметров для расчета
            PromptPointOptions ppo = new PromptPointOptions("\nУкажите точку вставки:");
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            // Any status other than OK, such as pressing Escape, ends the command before a
            // transaction is started.
            if (!(ppr.Status == PromptStatus.OK)) return;

            // These settings apply only to the per-box group tables drawn last: text height, the
            // required table style name, the row count and the column width.
            double specTextHeight = 2.5;
            string specTableStyleName = "Down Side";
            string groupeNumber = "";
            // Three rows per group table, matching the three rows filled in the last pass.
            int specTableRowCount = 3;
            double specTableColumnWidth = 30;

            //Координаты точки вставки
            double x0 = ppr.Value.X;
            // All geometry below is placed relative to this picked point, and z is always 0.
            double y0 = ppr.Value.Y;

            //Необходимые смещения от точки вставки
            double availableOffset = -300; // Смещение по вертикали для нового контура
            // Worked layout for box i = 1 with x0 = y0 = 0: frame at (0, -300), header block at
            // (0, -312), emergency switch at (145, -337), breaker j at (100 + 30j, -337), group
            // table at (85, -466).
            double boxOffset = 100;         // Смещение по горизонтали для автоматических выключателей
            double switcherOffset = -37;    // Смещение по вертикали для автоматических выключателей относительно предыдущего
            double groupeOffset = 30;       // Смещение по горизонтали для автоматических выключателей
            double emergencySwOffset = 145; // Смещение по горизонтали для выключателя аварийного отключения
            double textTableXOffset = 85; // Смещение по горизонтали для таблиц запроса на электроэнергию
            double textTableOffset = -166;  // Смещение по вертикали для таблиц запроса на электроэнергию

            //Переменные для атрибутов
            string boxName = "";
            // Shared scratch strings reused by every insertion pass below. Each attribute switch
            // copies whichever of them its tag maps to at the moment the block is inserted.
            string boxMainLine1 = "";
            string boxMainLine2 = "";
            string boxMainLine3 = "";
            string boxMainLine4 = "";
            string boxMainLine5 = "";
            string boxMainLine6 = "";
            string swLine1 = "";
            string swLine2 = "";

            //Переменные для запуска транзакций
            using (Transaction trans = blockdb.TransactionManager.StartTransaction())
            {
                // The block table is opened once and reused. Every name lookup in the passes below
                // expects that name to exist, as supplied by the import above.
                BlockTable bt = blockdb.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;

                //Вставка группы объектов относящихся к ЩС
                string blockToInsert;
                blockToInsert = "Schneider Electric_LeftSide";
                // First pass: one frame block per box, each 300 units lower than the previous one.
                // This block gets no attributes.
                for (int i = 0; i < scheme.oneBox.Count; ++i)
                {
                    BlockTableRecord btrSource = bt[blockToInsert].GetObject(OpenMode.ForRead) as BlockTableRecord;
                    // Model space is reopened for write on each iteration, and every entity this
                    // command creates is appended there.
                    BlockTableRecord btrDest = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    Point3d insertionPointW2 = new Point3d(x0, y0 + i * availableOffset, 0.0);
                    using (BlockReference br = new BlockReference(insertionPointW2, btrSource.ObjectId))
                    {
                        // The reference is appended to model space and registered with the
                        // transaction before anything else is done with it. The later passes
                        // attach attributes to the reference only after these two steps.
                        btrDest.AppendEntity(br);
                        trans.AddNewlyCreatedDBObject(br, true);
                    }
                }

                // Добавляем в каждый блок соответсвующие атрибуты
                blockToInsert = "Schneider Electric_803";
                // Second pass: the header block for each box. Its attributes LINE1 to LINE6
                // receive the box name, the two label lines, and the rounded installed power,
                // calculated power and calculated current.
                for (int i = 0; i < scheme.oneBox.Count; ++i)
                {
                    boxName = scheme.oneBox[i].boxNameAndPref.boxName;
                    boxMainLine1 = scheme.oneBox[i].boxMainLabel.boxFirstLine;
                    boxMainLine2 = scheme.oneBox[i].boxMainLabel.boxSecondLine;
                    // Values are rounded to two decimals and joined with units; for example, a
                    // powerFull of 3.456 becomes Pу=3.46кВт. The number's text format follows the
                    // current culture.
                    boxMainLine3 = "Pу=" + Math.Round(scheme.oneBox[i].boxMainLabel.powerFull, 2) + "кВт";
                    boxMainLine4 = "Pр=" + Math.Round(scheme.oneBox[i].boxMainLabel.powerCalculated, 2) + "кВт";
                    boxMainLine5 = "Iр=" + Math.Round(scheme.oneBox[i].boxMainLabel.currentCalculated, 2) + "А";

                    BlockTableRecord btrSource = bt[blockToInsert].GetObject(OpenMode.ForRead) as BlockTableRecord;
                    BlockTableRecord btrDest = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    // Places the header block 12 units below the frame of the same box.
                    int addOffsetHeight = -12;
                    Point3d insertionPoint3 = new Point3d(x0, y0 + addOffsetHeight + i * availableOffset, 0.0);
                    using (BlockReference br = new BlockReference(insertionPoint3, btrSource.ObjectId))
                    {
                        btrDest.AppendEntity(br);
                        trans.AddNewlyCreatedDBObject(br, true);
                        // Enumerating the definition yields its entities. Only attribute
                        // definitions that are not constant produce attribute references, because
                        // constant ones are shown from the definition itself.
                        foreach (ObjectId id in btrSource)
                        {
                            DBObject obj = id.GetObject(OpenMode.ForRead);
                            AttributeDefinition attDef = obj as AttributeDefinition;
                            if ((attDef != null) && (!attDef.Constant))
                            {
                                using (AttributeReference attRef = new AttributeReference())
                                {
                                    // Copies the definition's properties and positions the
                                    // attribute through the reference's transform, so the text
                                    // follows the insertion point.
                                    attRef.SetAttributeFromBlock(attDef, br.BlockTransform);

                                    // Tags are matched exactly. A non-constant tag outside LINE1
                                    // to LINE6 still gets an attribute, but with empty text.
                                    switch (attDef.Tag)
                                    {
                                        case "LINE1":
                                            attRef.TextString = boxName;
                                            break;
                                        case "LINE2":
                                            attRef.TextString = boxMainLine1;
                                            break;
                                        case "LINE3":
                                            attRef.TextString = boxMainLine2;
                                            break;
                                        case "LINE4":
                                            attRef.TextString = boxMainLine3;
                                            break;
                                        case "LINE5":
                                            attRef.TextString = boxMainLine4;
                                            break;
                                        case "LINE6":
                                            attRef.TextString = boxMainLine5;
                                            break;
                                        default:
                                            attRef.TextString = "";
                                            break;
                                    }

                                    // The attribute is attached to the reference first and then
                                    // registered with the transaction, so it is committed together
                                    // with the reference.
                                    br.AttributeCollection.AppendAttribute(attRef);
                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                }
                            }
                        }
                    }
                    double busbarXOffset = 75;
                    double busbarYOffset = -37;
                    double busbarToBusbarOffset = 1.5;
                    int groupToBusbarOffset = 3;
                    // Линия отходящая и заходящая в ЩС
                    Line busbar1 = new Line();
                    busbar1.StartPoint = new Point3d(x0 + busbarXOffset, y0 + i * availableOffset + busbarYOffset, 0.0);
                    // The busbar length grows with the group count. With 4 groups and x0 = 0, it
                    // runs from x = 75 to 75 + 4 * 30 + 10 = 205, just past the last breaker at x
                    // = 190.
                    busbar1.EndPoint = new Point3d(x0 + busbarXOffset + scheme.oneBox[i].boxGroupe.Count * groupeOffset + 10.0, y0 + i * availableOffset + busbarYOffset, 0.0);
                    // The first busbar is solid. busbar2 and busbar3 below it use the linetype
                    // ACAD_ISO02W100 at scale 0.2.
                    busbar1.Linetype = "Continuous";
                    BlockTableRecord currSpaceBTR = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    currSpaceBTR.AppendEntity(busbar1);
                    trans.AddNewlyCreatedDBObject(busbar1, true);
                    // +3
                    Line busbar2 = new Line();
                    // busbar2 sits groupToBusbarOffset = 3 units below busbar1, so for box 0 with
                    // y0 = 0 the three busbars lie at y = -37, -40 and -43.
                    busbar2.StartPoint = new Point3d(x0 + busbarXOffset, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset, 0.0);
                    busbar2.EndPoint = new Point3d(x0 + busbarXOffset + scheme.oneBox[i].boxGroupe.Count * groupeOffset + 10.0, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset, 0.0);
                    busbar2.Linetype = "ACAD_ISO02W100";
                    busbar2.LinetypeScale = 0.2;
                    currSpaceBTR = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    currSpaceBTR.AppendEntity(busbar2);
                    trans.AddNewlyCreatedDBObject(busbar2, true);
                    // +6
                    Line busbar3 = new Line();
                    busbar3.StartPoint = new Point3d(x0 + busbarXOffset, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset * 2, 0.0);
                    busbar3.EndPoint = new Point3d(x0 + busbarXOffset + scheme.oneBox[i].boxGroupe.Count * groupeOffset + 10.0, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset * 2, 0.0);
                    busbar3.Linetype = "ACAD_ISO02W100";
                    busbar3.LinetypeScale = 0.2;
                    currSpaceBTR = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    currSpaceBTR.AppendEntity(busbar3);
                    trans.AddNewlyCreatedDBObject(busbar3, true);

                    // One tick per busbar, j = 0 to 2, at the busbars' shared right end. Each tick
                    // spans from 0.75 above to 0.75 below its busbar, for example y = -36.25 to
                    // -37.75 for the first busbar of box 0.
                    for (int j = 0; j < 3; ++j)
                    {
                        Line busbarFiveEnd = new Line();
                        busbarFiveEnd.StartPoint = new Point3d(x0 + busbarXOffset + scheme.oneBox[i].boxGroupe.Count * groupeOffset + 10.0, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset * j + busbarToBusbarOffset / 2.0, 0.0);
                        busbarFiveEnd.EndPoint = new Point3d(x0 + busbarXOffset + scheme.oneBox[i].boxGroupe.Count * groupeOffset + 10.0, y0 + i * availableOffset + busbarYOffset - groupToBusbarOffset * j - busbarToBusbarOffset / 2.0, 0.0);
                        busbarFiveEnd.Linetype = "Continuous";
                        busbarFiveEnd.LinetypeScale = 0.2;
                        currSpaceBTR = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        currSpaceBTR.AppendEntity(busbarFiveEnd);
                        trans.AddNewlyCreatedDBObject(busbarFiveEnd, true);
                    }
                }

                //Вставка выключателя аварийного отключения
                blockToInsert = "Schneider Electric_203";
                // Third pass: one emergency switch block per box, labelled QS1 in every box. Its
                // LINE2 and LINE3 come from the box's entering-connection lines.
                for (int i = 0; i < scheme.oneBox.Count; ++i)
                {
                    boxName = "QS1";
                    boxMainLine1 = scheme.oneBox[i].boxMainLabel.enteringConnectionFirstLine;
                    boxMainLine2 = scheme.oneBox[i].boxMainLabel.enteringConnectionSecondLine;

                    BlockTableRecord btrSource = bt[blockToInsert].GetObject(OpenMode.ForRead) as BlockTableRecord;
                    BlockTableRecord btrDest = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    Point3d insertionPoint2 = new Point3d(x0 + emergencySwOffset, y0 + switcherOffset + i * availableOffset, 0.0);
                    using (BlockReference br = new BlockReference(insertionPoint2, btrSource.ObjectId))
                    {
                        btrDest.AppendEntity(br);
                        trans.AddNewlyCreatedDBObject(br, true);
                        br.ScaleFactors = new Scale3d(1.0, 1.0, 1.0);
                        foreach (ObjectId id in btrSource)
                        {
                            DBObject obj = id.GetObject(OpenMode.ForRead);
                            AttributeDefinition attDef = obj as AttributeDefinition;
                            // Same attribute-filling pattern as the header block, but only LINE1
                            // to LINE3 are mapped. Any other non-constant tag gets empty text.
                            if ((attDef != null) && (!attDef.Constant))
                            {
                                using (AttributeReference attRef = new AttributeReference())
                                {
                                    attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                    switch (attDef.Tag)
                                    {
                                        case "LINE1":
                                            attRef.TextString = boxName;
                                            break;
                                        case "LINE2":
                                            attRef.TextString = boxMainLine1;
                                            break;
                                        case "LINE3":
                                            attRef.TextString = boxMainLine2;
                                            break;
                                        default:
                                            attRef.TextString = "";
                                            break;
                                    }

                                    br.AttributeCollection.AppendAttribute(attRef);
                                    trans.AddNewlyCreatedDBObject(attRef, true);
                                }
                            }
                        }
                    }
                }

                //Вставка группы автоматов
                for (int i = 0; i < scheme.oneBox.Count; ++i)
                {
                    // Fourth pass: one breaker block per group. The QF, QFD and KM counters
                    // restart at 1 for each box, so designations are numbered within each box.
                    int countQF = 1;
                    int countQFD = 1;
                    int countContact = 1;

                    for (int j = 0; j < scheme.oneBox[i].boxGroupe.Count; ++j)
                    {
                    //Проверка групп для корректного отображения 
                        if (scheme.oneBox[i].boxGroupe[j].gTypeUser == "Роз.быт.")
                        //Если тип РОЗБыт выбирается блок и подписывается как QFD
                        {
                            // Household-socket groups use block 301 and take the next QFD number.
                            // Every other group, reserve groups included, takes the next QF
                            // number. For groups [Роз.быт., other, Роз.быт.] this gives QFD-1,
                            // QF-1, QFD-2.
                            blockToInsert = "Schneider Electric_301";
                            boxName = "QFD-" + countQFD++;
                        }
                        else
                        {
                            //В остальных случаях пишится QF с иным индексом и если это 3-х фазная то блок 103
                            boxName = "QF-" + countQF++;
                            // Other groups use block 103 when the phase field equals the
                            // three-phase marker, and block 101 otherwise. For block 101, the
                            // phases A, B and C are written into LINE4 as L1, L2 and L3.
                            if (scheme.oneBox[i].boxGroupe[j].gNumberPhases == "3-х фазн.")
                            blockToInsert = "Schneider Electric_103";
                            else
                            //И блок 101 с записью под какой фазой он находится
                            {
                                blockToInsert = "Schneider Electric_101";
                                switch (scheme.oneBox[i].boxGroupe[j].gNumberPhases)
                                {
                                    case "A":
                                        boxMainLine3 = "L1"; break;
                                    case "B":
                                        boxMainLine3 = "L2"; break;
                                    case "C":
                                        boxMainLine3 = "L3"; break;
                                }
                            }
                        }

                        // The two switcher lines are copied for every group, reserve or not.
                        boxMainLine1 = scheme.oneBox[i].boxGroupe[j].switcherFirstLine;
                        boxMainLine2 = scheme.oneBox[i].boxGroupe[j].switcherSecondLine;

                        // Reserve groups get empty LINE5 to LINE9, so only the designation, the
                        // switcher lines and LINE4 appear on them.
                        if (scheme.oneBox[i].boxGroupe[j].gTypeUser == "Резерв")
                        //Для не использованных автоматов атрибуты заполняются пустыми символами
                        {
                            boxMainLine4 = ""; boxMainLine5 = ""; boxMainLine6 = ""; swLine1 = ""; swLine2 = "";
                        }
                        else
                        {
                            //Задамся правилом что 1. в подпись QF, не кривовато, но пусть будет
                            if (scheme.oneBox[i].boxNameAndPref.insertNumberGroupe)
                                groupeNumber = (j + 1).ToString();
                            else
                                groupeNumber = "";
                            // LINE5 text is the box prefix, the optional 1-based group number and
                            // the suffix, then power, cos, current and cable length joined by
                            // hyphens. With prefixStart гр., an empty prefixEnd and
                            // insertNumberGroupe set, group j = 0 starts with гр.1 - followed by
                            // the four values.
                            boxMainLine4 = scheme.oneBox[i].boxNameAndPref.prefixStart + groupeNumber + scheme.oneBox[i].boxNameAndPref.prefixEnd
                                + " - " + scheme.oneBox[i].boxGroupe[j].gPowerFull + "-"
                                + scheme.oneBox[i].boxGroupe[j].gCos + "-"
                                + scheme.oneBox[i].boxGroupe[j].gCurrentFull + "-"
                                + scheme.oneBox[i].boxGroupe[j].gCableLenght;
                            //Подпись PvL
                            string cableType;
                            // Emergency boxes use the setup's emergency cable type; all others use
                            // the working cable type.
                            if (scheme.oneBox[i].boxNameAndPref.emergency)
                                cableType = scheme.pSetUp.emCableType;
                            else
                                cableType = scheme.pSetUp.workCableType;
                            string coreCount;
                            if (scheme.oneBox[i].boxNameAndPref.emergency)
                            {
                                // emLoadIsBap becomes true when at least one unit in the group has
                                // bap set. The loop stops at the first such unit.
                                bool emLoadIsBap = false;
                                foreach (LightUnit unit in scheme.oneBox[i].boxGroupe[j].gEquipment)
                                {
                                    if (unit.bap == true)
                                    {
                                        emLoadIsBap = true;
                                        break;
                                    }
                                }

                                // Core count for emergency boxes: a group gets 2x3x (three-phase)
                                // or 4x (single-phase) only when it has a contactor, leghtEmCable2
                                // is nonzero and at least one unit is bap. In every other case it
                                // gets 5x or 3x, as in normal boxes.
                                if (scheme.oneBox[i].boxGroupe[j].gNumberPhases == "3-х фазн.")
                                {
                                    // This contactor test ignores case: any value whose lower-case
                                    // form is not нет counts as a contactor.
                                    if (scheme.oneBox[i].boxGroupe[j].gContactor.ToLower() != "нет")
                                    {
                                        if ((scheme.pSetUp.leghtEmCable2 == 0) || !emLoadIsBap)
                                            coreCount = "5x";
                                        else
                                            coreCount = "2x3x";

                                    }
                                    else
                                        coreCount = "5x";
                                }
                                else
                                {
                                    if (scheme.oneBox[i].boxGroupe[j].gContactor.ToLower() != "нет")
                                    {
                                        if ((scheme.pSetUp.leghtEmCable2 == 0) || !emLoadIsBap)
                                            coreCount = "3x";
                                        else
                                            coreCount = "4x";
                                    }
                                    else
                                        coreCount = "3x";
                                }
                            }
                            else
                            {
                                // Non-emergency groups get 5x for the three-phase marker and 3x
                                // for any other phase value.
                                if (scheme.oneBox[i].boxGroupe[j].gNumberPhases == "3-х фазн.")
                                    coreCount = "5x";
                                else
                                    coreCount = "3x";
                            }

                            // LINE6 text is the product of power and cable length, the voltage
                            // loss, the cable type, then the core count followed by the
                            // cross-section. For power 0.5 and length 20, it starts with 10 - .
                            boxMainLine5 = "" + scheme.oneBox[i].boxGroupe[j].gPowerFull *  scheme.oneBox[i].boxGroupe[j].gCableLenght + " - "+ scheme.oneBox[i].boxGroupe[j].gVoltageLoss + "-" + cableType + "-" + coreCount + scheme.oneBox[i].boxGroupe[j].gCableCross;

                            // A group with a contactor gets the next KM number in this box and its
                            // two contactor lines. Groups without one leave LINE7 to LINE9 blank
                            // and do not advance the KM counter, so KM numbers stay contiguous.
                            if (scheme.oneBox[i].boxGroupe[j].gContactor.ToLower() != "нет")
                            {
                                boxMainLine6 = "КМ-" + countContact++;
                                swLine1 = scheme.oneBox[i].boxGroupe[j].contactorFirstLine;
                                swLine2 = scheme.oneBox[i].boxGroupe[j].contactorSecondLine;
                            }
                            else
                            {
                                boxMainLine6 = "";
                                swLine1 = "";
                                swLine2 = "";
                            }
                        }
                        // blockToInsert was chosen above for this group, so each group's block can
                        // differ from the previous one.
                        BlockTableRecord btrSource = bt[blockToInsert].GetObject(OpenMode.ForRead) as BlockTableRecord;
                        BlockTableRecord btrDest = bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite) as BlockTableRecord;
                        // Breakers sit 30 units apart, starting 100 units right of the insertion
                        // point, all on the row y0 - 37 shared with the emergency switch.
                        Point3d insertionPoint1 = new Point3d(x0 + boxOffset + groupeOffset * j, y0 + switcherOffset + i * availableOffset, 0.0);
                        using (BlockReference br = new BlockReference(insertionPoint1, btrSource.ObjectId))
                        {
                            btrDest.AppendEntity(br);
                            trans.AddNewlyCreatedDBObject(br, true);

                            br.ScaleFactors = new Scale3d(1.0, 1.0, 1.0);
                            // Only dynamic blocks are adjusted. Their writable Type property is
                            // set by position in GetAllowedValues, so the result depends on the
                            // order of values defined in the block.
                            if (br.IsDynamicBlock)
                            {
                                DynamicBlockReferencePropertyCollection pc = br.DynamicBlockReferencePropertyCollection;
                                foreach (DynamicBlockReferenceProperty prop in pc)
                                {
                                    object[] values = prop.GetAllowedValues();
                                    if (prop.PropertyName == "Type" && !prop.ReadOnly)
                                    {

                                        // Index 1 is used for no contactor, 4 for a reserve group
                                        // without a contactor, 2 for НО and 3 for НЗ. Any other
                                        // contactor text leaves the Type value unchanged. This
                                        // switch matches the two spellings Нет and нет exactly.
                                        switch (scheme.oneBox[i].boxGroupe[j].gContactor)
                                        {
                                            //Нет контактора использует исходный блок, если тип резевр, то со своим типом
                                            case "Нет":
                                            case "нет":
                                                if (scheme.oneBox[i].boxGroupe[j].gTypeUser == "Резерв")
                                                    prop.Value = values[4];
                                                else
                                                    prop.Value = values[1];
                                                break;
                                            case "НО":
                                                prop.Value = values[2];
                                                break;
                                            case "НЗ":
                                                prop.Value = values[3];
                                                break;
                                            default: break;
                                        }
                                        continue;
                                    }

                                }
                            }

                            // Attributes are added after the Type property is set. LINE1 to LINE9
                            // map to the designation, the switcher lines, the phase, the two cable
                            // labels, the KM designation and the two contactor lines.
                            foreach (ObjectId id in btrSource)
                            {
                                DBObject obj = id.GetObject(OpenMode.ForRead);
                                AttributeDefinition attDef = obj as AttributeDefinition;
                                if ((attDef != null) && (!attDef.Constant))
                                {
                                    using (AttributeReference attRef = new AttributeReference())
                                    {
                                        attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                        switch (attDef.Tag)
                                        {
                                            case "LINE1":
                                                attRef.TextString = boxName;
                                                break;
                                            case "LINE2":
                                                attRef.TextString = boxMainLine1;
                                                break;
                                            case "LINE3":
                                                attRef.TextString = boxMainLine2;
                                                break;
                                            case "LINE4":
                                                attRef.TextString = boxMainLine3;
                                                break;
                                            case "LINE5":
                                                attRef.TextString = boxMainLine4;
                                                break;
                                            case "LINE6":
                                                attRef.TextString = boxMainLine5;
                                                break;
                                            case "LINE7":
                                                attRef.TextString = boxMainLine6;
                                                break;
                                            case "LINE8":
                                                attRef.TextString = swLine1;
                                                break;
                                            case "LINE9":
                                                attRef.TextString = swLine2;
                                                break;
                                            default:
                                                attRef.TextString = "";
                                                break;
                                        }

                                        br.AttributeCollection.AppendAttribute(attRef);
                                        trans.AddNewlyCreatedDBObject(attRef, true);                                      
                                        
                                        
                                    }
                                }
                            }                            
                        }
                    }
                }

                //Вставка таблиц групп
                DBDictionary styleDictionary = trans.GetObject(blockdb.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                // Returning here skips Commit, so disposing the transaction discards every block,
                // line and attribute created above, and no message is printed. The imported block
                // definition remains, since it was added before this transaction.
                if (styleDictionary.Contains(specTableStyleName) == false)
                    return;

                // The table style's template supplies the formatting that each new table copies
                // before it is resized.
                TableStyle tableStyle = trans.GetObject(styleDictionary.GetAt(specTableStyleName), OpenMode.ForRead) as TableStyle;
                TableTemplate tblTemplate = trans.GetObject(tableStyle.Template, OpenMode.ForRead) as TableTemplate;

                for (int i = 0; i < scheme.oneBox.Count; ++i)
                {
                    // Fifth pass: one table per box, with 3 rows and one column per group, placed
                    // 85 units right and 166 units below the box's insertion point.
                    Table tb = new Table();
                    tb.CopyFrom(tblTemplate, TableCopyOptions.CopyDataTypeAndFormat);
                    // The layout is generated from the copied template before SetSize changes the
                    // row and column counts.
                    tb.GenerateLayout();

                    tb.SetSize(specTableRowCount, scheme.oneBox[i].boxGroupe.Count);
                    tb.Position = new Point3d(x0 + textTableXOffset, y0 + textTableOffset + i * availableOffset, 0.0);
                    tb.ScaleFactors = new Scale3d(1.0, 1.0, 1.0);

                    // One width of 30 is applied to all columns, matching the breaker spacing.
                    // Column j spans x0 + 85 + 30j to x0 + 115 + 30j, so its centre x0 + 100 + 30j
                    // lines up with breaker j.
                    tb.SetColumnWidth(specTableColumnWidth);

                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    btr.AppendEntity(tb);
                    trans.AddNewlyCreatedDBObject(tb, true);

                    // Row 0 holds the group's user name, row 1 its full power and row 2 its full
                    // current. Each is written as text 2.5 high, centred in the cell.
                    for (int j = 0; j < scheme.oneBox[i].boxGroupe.Count; ++j)
                    {
                        tb.Cells[0, j].TextHeight = specTextHeight;
                        tb.Cells[1, j].TextHeight = specTextHeight;
                        tb.Cells[2, j].TextHeight = specTextHeight;
                        tb.Cells[0, j].Alignment = CellAlignment.MiddleCenter;
                        tb.Cells[1, j].Alignment = CellAlignment.MiddleCenter;
                        tb.Cells[2, j].Alignment = CellAlignment.MiddleCenter;
                        tb.Cells[0, j].SetValue(scheme.oneBox[i].boxGroupe[j].gUserName, 0);
                        tb.Cells[1, j].SetValue(scheme.oneBox[i].boxGroupe[j].gPowerFull + "", 0);
                        tb.Cells[2, j].SetValue(scheme.oneBox[i].boxGroupe[j].gCurrentFull + "", 0);
                    }
                }
                // A single commit makes all five passes appear in the drawing together.
                trans.Commit();
            }
        }
        /// <summary>
        /// Registers the command sp, which writes the whole specification as one table at the
        /// picked point.
        /// </summary>
        [CommandMethod("sp")]
        public static void SpecificationWriter()
        {
            // The table style spA3 must exist in the drawing after the import. If it does not, the
            // command stops with a message naming it.
            string specTableStyleTitle = "spA3";// -Должно быть имя стиля таблицы
            // Height given to each data row as it is inserted below the header.
            double specTableRowHeight = 8.0; // Высота ячейки

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Repeats the import steps of the od command; its messages describe the file as the
            // source of the table style.
            string blockfileName = "C:\\eel\\EEL.dwg";
            if (!File.Exists(blockfileName))
            { ed.WriteMessage("\nОтсутствует файл источника стиля таблиц! Работа прекращена."); return; }

            Database blockdb = doc.Database;

            try
            {
                string blockname = SymbolUtilityServices.GetSymbolNameFromPathName(blockfileName, "dwg");

                using (Database tempdb = new Database(false, true))
                {
                    tempdb.ReadDwgFile(blockfileName, FileShare.Read, true, ""); // Read the DWG into a side database
                    bool isAnnotative = tempdb.AnnotativeDwg; // save for comparison
                    ObjectId blkdefid = blockdb.Insert(blockname, tempdb, false); // Add the block table record from the other drawing to this database

                    if (isAnnotative)
                    {
                        Transaction trans = blockdb.TransactionManager.StartTransaction();
                        using (trans)
                        {
                            // tranfer the annotation setting from the block being copied to the block table record
                            BlockTableRecord blkDef = (BlockTableRecord)trans.GetObject(blkdefid, OpenMode.ForWrite);
                            blkDef.Annotative = AnnotativeStates.False;

                            trans.Commit();
                        }
                    }

                    doc.Editor.WriteMessage("\nФайл источника стиля таблиц.");
                }
            }
            catch (System.Exception ex)
            { ed.WriteMessage("\nОшибка загрузки файла стиля таблиц\": {0} - работа прекращена.", ex.Message); return; }

            OpenFileDialog dlg = new OpenFileDialog("Выберите файл с однолинейными схемами", null, "bin", "ExcelFileToLink", OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder);
            DialogResult fileResult = dlg.ShowDialog();
            if (fileResult != DialogResult.OK) return;
            string filename = dlg.Filename;

            My_IO_DLL io = new My_IO_DLL();
            LightingVar scheme = new LightingVar();
            try
            {
                scheme = io.LoadConfiguration(filename);
            }
            catch (System.Exception ex)
            { ed.WriteMessage("\nОшибка загрузки файла с однолинейными схемами\": {0} - работа прекращена.", ex.Message); return; }

            //Запрос точки вставки таблицы
            PromptPointOptions ppo = new PromptPointOptions("\nУкажите точку вставки:");
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            if (!(ppr.Status == PromptStatus.OK)) return;

            //Получение итоговой спецификации
            List<Unit> complitedSpec = scheme.compliteSpecification;

            //Создание строк специфиации с учетом ширины ячеек
            List<SpecLine> specSort = Specification(complitedSpec,scheme.pSetUp);

            //Устанавливаем ориентиры для вывода таблицы
            int specCountColumn = 9;
            //Координаты точки вставки
            double X0 = ppr.Value.X;
            double Y0 = ppr.Value.Y;

            // Specification has already expanded each unit into one or more SpecLine rows, so all
            // text measuring happens before this transaction starts.
            using (Transaction trans = blockdb.TransactionManager.StartTransaction())
            {
                DBDictionary styleDictionary = trans.GetObject(blockdb.TableStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                // A missing style ends the command inside the using block without Commit. Nothing
                // has been added to the drawing yet at this point.
                if (styleDictionary.Contains(specTableStyleTitle) == false)
                { ed.WriteMessage("\n Отсутствует стиль таблицы {0} - работа прекращена.", specTableStyleTitle); return; }

                TableStyle tableStyle = trans.GetObject(styleDictionary.GetAt(specTableStyleTitle), OpenMode.ForRead) as TableStyle;
                TableTemplate tblTemplate = trans.GetObject(tableStyle.Template, OpenMode.ForRead) as TableTemplate;

                // The table takes its formatting from the style's template. The code then writes
                // nine header cells in row 0, so the template needs at least nine columns.
                Table tb = new Table();
                tb.CopyFrom(tblTemplate, TableCopyOptions.CopyDataTypeAndFormat);
                tb.GenerateLayout();

                tb.Position = new Point3d(X0, Y0, 0);

                #region Вставка Таблицы
                BlockTable bt = trans.GetObject(blockdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                btr.AppendEntity(tb);
                trans.AddNewlyCreatedDBObject(tb, true);

                // Header cells are centred. Column indexes run from 0 to 8, one per specification
                // field.
                for (int i = 0; i < specCountColumn; ++i)
                    tb.Cells[0, i].Alignment = CellAlignment.MiddleCenter;

                tb.Cells[0, 0].SetValue("Поз.", 0);
                tb.Cells[0, 1].SetValue("Наименование и техническая характеристика", 0);
                tb.Cells[0, 2].SetValue("Тип, марка, обозначение документа, опросного листа", 0);
                tb.Cells[0, 3].SetValue("Код продукции", 0);
                tb.Cells[0, 4].SetValue("Поставщик", 0);
                tb.Cells[0, 5].SetValue("Ед. изме- рения", 0);
                tb.Cells[0, 6].SetValue("Кол.", 0);
                tb.Cells[0, 7].SetValue("Масса 1 ед. кг", 0);
                tb.Cells[0, 8].SetValue("Примечание", 0);

                // Each SpecLine gets its own table row inserted at i + 1, so rows appear directly
                // below the header in the order Specification produced them.
                for (int i = 0; i < specSort.Count; ++i)
                {
                    tb.InsertRows(i + 1, specTableRowHeight, 1);
                    for (int j = 0; j < specCountColumn; ++j)
                    {
                        tb.Cells[i + 1, j].TextHeight = 2.5;
                        // Column 1, which holds the name and characteristics text, is
                        // left-aligned; every other column is centred.
                        if (j == 1) tb.Cells[i + 1, j].Alignment = CellAlignment.MiddleLeft;
                        else tb.Cells[i + 1, j].Alignment = CellAlignment.MiddleCenter;
                    }
                    tb.Cells[i + 1, 0].SetValue(specSort[i].num, 0);
                    tb.Cells[i + 1, 1].SetValue(specSort[i].firstLine, 0);
                    tb.Cells[i + 1, 2].SetValue(specSort[i].name, 0);
                    tb.Cells[i + 1, 3].SetValue(specSort[i].code, 0);
                    tb.Cells[i + 1, 4].SetValue(specSort[i].maker, 0);
                    tb.Cells[i + 1, 5].SetValue(specSort[i].measurement, 0);
                    tb.Cells[i + 1, 6].SetValue(specSort[i].quantity, 0);
                    tb.Cells[i + 1, 7].SetValue(specSort[i].weight, 0);
                    tb.Cells[i + 1, 8].SetValue(specSort[i].note, 0);                    
                }

                #endregion
                // The commit adds the finished table to model space.
                trans.Commit();
            }
        }

        /// <summary>
        /// Сборка полной спецификации с разбивкой по высоте строки 
        /// </summary>
        /// <param name="spec">Входящий объект спецификации (List)</param>
        /// <param name="su">Конфигурация ячеек спецификации</param>
        /// <returns>Строки спецификации (List)</returns>
        public static List<SpecLine> Specification(List<Unit> spec, SetUp su)
        {
            //Задаем базовые параметры для расчета ширины ячейки 
            string myFont = "Arial";
            // Each text cell is wrapped to its column width, and a unit takes as many rows as its
            // longest wrapped column. Widths come from SetUp in the order firstLine, name, code,
            // maker, note, and are compared directly with the pixel widths TextRenderer measures
            // for this 3-point font, so they must be given in the same units.
            float fontSize = 3f; // высота шрифта

            //Создаем SetUp в виде таблицы соотношения колонок в спецификации
            List<int> columnResult = new List<int>() { su.spDescription, su.spName, su.spArticle, su.spMaker, su.spRemark };
            //В этих параметрах сосредоточенны текстовки для колонок
            List<SpecLine> resultSpec = new List<SpecLine>();

            //Задаем базовые переменные для расчета специфкации
            string num, measurement, quantity, weight;

            //Определяем относительные координаты 
            //Задаем шрифт ячейки
            Font font = new Font(myFont, fontSize);
            //Задаем колекцию
            List<string> columnFirstLineList = new List<string>();
            List<string> columnSecondLineList = new List<string>();
            List<string> columnThirdLineList = new List<string>();
            List<string> columnFourthLineList = new List<string>();
            List<string> columnFifthLineList = new List<string>();
            List<string> splitedTextLine = new List<string>();

            // Example: if a unit's firstLine wraps into three pieces and its other text columns
            // into one, the unit yields three SpecLines. num, measurement, quantity and weight
            // appear only on the first, and the shorter columns are padded with empty strings.
            for (int i = 0; i < spec.Count; ++i)
            {
                columnFirstLineList.Clear();
                columnSecondLineList.Clear();
                columnThirdLineList.Clear();
                columnFourthLineList.Clear();
                columnFifthLineList.Clear();
                //Вызов функции разделения текста для каждой колонки
                //В одну функцию передается соответсвующий текст, максимальная ширина ячейки, шрифт
                columnFirstLineList = mySplitFunction(spec[i].firstLine, columnResult[0], font, ' ');
                columnSecondLineList = mySplitFunction(spec[i].name, columnResult[1], font, ' ');
                columnThirdLineList = mySplitFunction(spec[i].code, columnResult[2], font, ' ');
                columnFourthLineList = mySplitFunction(spec[i].maker, columnResult[3], font, ' ');
                columnFifthLineList = mySplitFunction(spec[i].note, columnResult[4], font, ' ');
                //Определяем на какую ячейку пришлось больше всего записей
                int lengthEERSpec = Math.Max(columnFirstLineList.Count, columnSecondLineList.Count);
                // The row count is the largest piece count among the five wrapped columns. Each
                // split returns at least one piece, so every unit produces at least one row.
                int lengthOKDP = Math.Max(columnThirdLineList.Count, columnFourthLineList.Count);
                int lengthRemark = Math.Max(columnFifthLineList.Count, lengthOKDP);
                lengthEERSpec = Math.Max(lengthEERSpec, lengthRemark);
                //Добавляем дополнительные строки с учетом ячейки которая больше всего внесла записей
                for (int j = 0; j < lengthEERSpec; j++)
                {
                    if (j == 0) //Если это первый проход, записываем основные поля
                    {
                        num = spec[i].num;
                        measurement = spec[i].measurement;
                        weight = spec[i].weght;
                        // A quantity of 0 blanks both quantity and weight on the first row.
                        // Otherwise the quantity is written as text.
                        if (spec[i].quantity == 0)
                        {
                            quantity = "";
                            weight = "";
                        }
                        else
                        {
                            quantity = spec[i].quantity + "";
                            weight = spec[i].weght;
                        }
                    }
                    else //Если это не первый проход то заполняем их пустой строкой
                    {
                        // Continuation rows carry only the wrapped text of the five text columns.
                        num = "";
                        measurement = "";
                        quantity = "";
                        weight = "";
                    }

                    //заполняем коллекцию записей на accoundNum записей
                    //Если записей окажется меньше, и менее итоговой, то мы их просто раздуем.
                    if (!(columnFirstLineList.Count > j)) columnFirstLineList.Add("");
                    // j grows by one per row, and each list already has at least one entry. Adding
                    // a single empty string whenever a list is shorter than j + 1 is therefore
                    // enough to keep index j valid.
                    if (!(columnSecondLineList.Count > j)) columnSecondLineList.Add("");
                    if (!(columnThirdLineList.Count > j)) columnThirdLineList.Add("");
                    if (!(columnFourthLineList.Count > j)) columnFourthLineList.Add("");
                    if (!(columnFifthLineList.Count > j)) columnFifthLineList.Add("");
                    // The SpecLine arguments follow the same order as the nine table columns
                    // written by SpecificationWriter. The measurement, quantity and weight values
                    // sit between the fourth and fifth text columns.
                    resultSpec.Add(new SpecLine(num, columnFirstLineList[j], columnSecondLineList[j], columnThirdLineList[j], columnFourthLineList[j], measurement, quantity, weight, columnFifthLineList[j]));
                }
            }

            // The font is disposed only after every measuring call for every unit is done.
            font.Dispose();
            return resultSpec;
        }

        /// <summary>
        /// Функция разбивки текста по ячейкам
        /// </summary>
        /// <param name="inputText">Входящий текст</param>
        /// <param name="sizeLine">Размер строки</param>
        /// <param name="myFont">Текущий шрифт</param>
        /// <param name="symbol">Разделительный символ</param>
        /// <returns></returns>
        public static List<string> mySplitFunction(string inputText, int sizeLine, Font myFont, char symbol)
        {
            //Коллекция разделителей слов, доступных для разрыва
            List<char> symbolCollection = new List<char> { ' ', '-', '/', '\\', '.', ',' };
            //Финальная коллеция строк для вывода пользователю
            List<string> resultCollection = new List<string>();
            // Wraps inputText into lines narrower than sizeLine, as measured by TextRenderer. The
            // text is first split on symbol, and any piece still too wide is split recursively on
            // the next separator in symbolCollection. The pieces are then greedily rejoined with
            // symbol while the joined width stays below sizeLine.
            List<string> preResultCollection = new List<string>();
            List<string> messColection = new List<string>();

            Size ssr;

            //Множественный сплит входного текста на отдельные строки (разделитель - пробел)
            string[] bufResultCollection = inputText.Split(symbol);

            //Перепишем его
            for (int i = 0; i < (bufResultCollection.Length); ++i)
            { 
                // Width is measured in pixels for the given font. Only pieces wider than sizeLine
                // are split further.
                ssr = TextRenderer.MeasureText(bufResultCollection[i], myFont);
                if (ssr.Width > sizeLine)
                {
                    // The next separator is the one after the current symbol in symbolCollection.
                    // A symbol not in the list gives -1 + 1 = 0, so the space is tried next. After
                    // the comma, the last entry, no separator is left, and the wide piece is kept
                    // whole.
                    int symbolIndex = symbolCollection.FindIndex(x => x == symbol);
                    symbolIndex = symbolIndex + 1;
                    if (symbolIndex < symbolCollection.Count)
                    {
                        messColection = mySplitFunction(bufResultCollection[i], sizeLine, myFont, symbolCollection[symbolIndex]);
                        for (int j = 0; j < messColection.Count; j++)
                        {
                            // Split removed the separator, so it is appended back to every
                            // recursive piece except the last. For example, A-B split on - returns
                            // A and B, which are stored as A- and B.
                            if (j == (messColection.Count - 1)) preResultCollection.Add(messColection[j]);
                            else preResultCollection.Add(messColection[j] + symbolCollection[symbolIndex]);
                        }
                    }
                    else preResultCollection.Add(bufResultCollection[i]);
                }
                else preResultCollection.Add(bufResultCollection[i]);
            }

            //Множественное объединение входного массива строк в выходной массив записей
            int j2 = 0;
            //Флаг, на отсеивание "нуля" для множественного сложения  
            bool flagFirstNote = true;
            // Greedy merge: the first piece starts the result. Each following piece is appended to
            // the last line with symbol between them if the combined width stays strictly below
            // sizeLine; otherwise it starts a new line. Pieces aa, bb, cc, where aa bb fits but aa
            // bb cc does not, give [aa bb, cc].
            while (j2 < preResultCollection.Count)
            {
                // flagFirstNote is true only before the first piece is added, which guarantees
                // resultCollection is non-empty whenever its last element is read.
                if (flagFirstNote == false) //flagFirstNote - это отсекающий "0"
                {
                    string checkString = resultCollection[resultCollection.Count - 1] + symbol.ToString() + preResultCollection[j2];
                    ssr = TextRenderer.MeasureText(checkString, myFont);
                    if (ssr.Width < sizeLine)
                    {
                        resultCollection[resultCollection.Count - 1] = resultCollection[resultCollection.Count - 1] + symbol.ToString() + preResultCollection[j2];
                    }
                    else
                    {
                        // A piece that is itself wider than sizeLine still becomes its own line,
                        // unchanged.
                        resultCollection.Add(preResultCollection[j2]);
                        flagFirstNote = false;
                    }
                }
                else
                {
                    resultCollection.Add(preResultCollection[j2]);
                    flagFirstNote = false; //Отсекаем "0"
                }
                ++j2;
            }
            return resultCollection;
        }

        /// <summary>
        /// Implements IExtensionApplication, so AutoCAD calls Initialize when it loads this
        /// assembly.
        /// </summary>
        public class MyApp : IExtensionApplication
        {
            public void Initialize()
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // The handler is attached on each Initialize call and is not removed, since
                // Terminate is empty.
                currentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            /// <summary>
            /// Handles a failed assembly load by returning an assembly already loaded in the domain
            /// whose full name, including version and key token, matches the requested name
            /// exactly. Returning null lets the runtime report the load failure as usual.
            /// </summary>
            Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
            {
                Assembly[] resultAssembly = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < resultAssembly.Length; ++i)
                {
                    if (resultAssembly[i].FullName == args.Name)
                        return resultAssembly[i];
                }
                return null;
            }

            public void Terminate()
            {
            }
        }
    }    
}
