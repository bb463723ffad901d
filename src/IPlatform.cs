/*
 * Declares IPlatform, an internal interface that has no members.
 */
using UnityEngine;

interface IPlatform
{
}
