/*
 * Abstract layer over SerializedMonoBehaviour that adds no members of its own.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Scripts.DependencyInjection
{
    public abstract class SerializedSealedMonoBehaviour : SerializedMonoBehaviour
    {

    }
}
