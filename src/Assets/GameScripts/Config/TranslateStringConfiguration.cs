/*
 * Serializable record holding one string's Russian and English text, located by its table and row
 * names.
 */
using System;

[Serializable]
public class TranslateStringConfiguration : BaseIdClass
{
    public string table_name;
    public string row_name;
    public string ru_RU;
    public string en_US;
}
