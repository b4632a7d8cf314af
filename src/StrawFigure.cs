/*
 * A component whose Start and Update are empty, so attaching it adds no behaviour.
 */
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using Belvatia.Random;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Processors;

public class StrawFigure : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }
}
