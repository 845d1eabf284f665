/*
 * Data model of a saved lighting scheme. A LightingVar holds its boxes, the settings and the
 * finished specification as Unit rows. Each OneBox carries its name and prefixes, its main label
 * values and its groups, and each Groupe lists its LightUnit equipment. Every type except SpecLine
 * is [Serializable] because My_IO_DLL reads the scheme back with BinaryFormatter. SpecLine is the
 * all-string row of the printed specification table.
 */
using System;
using System.Collections.Generic;

namespace EE_LightingVarDLL
{
    /// <summary>
    /// Схема освещения, как ее сохраняет программа расчета: щиты, настройки и итоговая спецификация.
    /// </summary>
    [Serializable]
    public class LightingVar
    {
        /// <summary>
        /// BinaryFormatter matches each saved field by its type and name, so renaming or retyping a
        /// field in these classes breaks loading of scheme files already written.
        /// </summary>
        public List<OneBox> oneBox;
        public SetUp pSetUp;
        public List<Unit> compliteSpecification;
    }

    [Serializable]
    public class OneBox
    {
        public BoxNameAndPref boxNameAndPref;
        public BoxMainLabel boxMainLabel;
        public List<Groupe> boxGroupe;
    }

    [Serializable]
    public class BoxNameAndPref
    {
        public string boxName, prefixStart, prefixEnd;
        public bool insertNumberGroupe, emergency;
    }

    [Serializable]
    public class BoxMainLabel
    {
        public string boxFirstLine, boxSecondLine, enteringConnectionFirstLine, enteringConnectionSecondLine;
        public double powerFull, powerCalculated, currentCalculated;
    }

    [Serializable]
    public class Groupe
    {
        public string gUserName, gTypeUser, gNumberPhases, gContactor;
        public string switcherFirstLine, switcherSecondLine, contactorFirstLine, contactorSecondLine;
        public double gPowerFull, gCableLenght, gCos, gCurrentFull, gVoltageLoss, gCableCross;
        public List<LightUnit> gEquipment;
    }

    [Serializable]
    public class LightUnit
    {
        public bool bap;
    }

    [Serializable]
    public class SetUp
    {
        // Ширины текстовых колонок спецификации
        public int spDescription, spName, spArticle, spMaker, spRemark;
        public string emCableType, workCableType;
        public double leghtEmCable2;
    }

    [Serializable]
    public class Unit
    {
        public string num, firstLine, name, code, maker, measurement, weght, note;
        public double quantity;
    }

    /// <summary>
    /// Строка таблицы спецификации.
    /// </summary>
    public class SpecLine
    {
        /// <summary>
        /// Every field is a string, so a continuation row can leave number, unit, quantity and
        /// weight empty, as SpecificationTests expects, even where the matching Unit value is a
        /// double.
        /// </summary>
        public string num, firstLine, name, code, maker, measurement, quantity, weight, note;

        public SpecLine(string num, string firstLine, string name, string code, string maker, string measurement, string quantity, string weight, string note)
        {
            this.num = num;
            this.firstLine = firstLine;
            this.name = name;
            this.code = code;
            this.maker = maker;
            this.measurement = measurement;
            this.quantity = quantity;
            this.weight = weight;
            this.note = note;
        }
    }
}
