/*
 * A serializable base type that carries a single public integer id.
 */
using System;

[Serializable]
public class BaseIdClass
{
    public int id;
}
