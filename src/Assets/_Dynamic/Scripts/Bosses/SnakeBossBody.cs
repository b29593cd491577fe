/*
 * Empty SnakeBossPart subclass for body segments; AddBodyPart adds it when missing.
 */
using UnityEngine;

public class SnakeBossBody : SnakeBossPart
{
}
