/*
 * Simulates a scheduler task by sleeping in 10 ms steps, reporting progress after each step and
 * checking for cancellation. It can also throw when the wait ends. For example, a 2000 ms wait
 * takes 200 steps and reports 0.005, 0.01, and so on up to 1.
 */
using System;
using System.Threading;
using TaskManagement;
using UnityEngine;

public class TestTask : ITask
{
    public static System.Random random = new System.Random();
    public static int testTaskCounter = 0;
    private readonly int waittime_ms;
    private readonly bool shouldFail;
    public readonly string name;
    public CancellationTokenSource tokenSource;
    
    public TestTask(int waittime_ms, bool shouldFail, string name, CancellationTokenSource tokenSource)
    {
        this.waittime_ms = waittime_ms;
        this.shouldFail = shouldFail;
        this.tokenSource = tokenSource;
        // Tasks set to fail get " (F)" appended, which the scheduler window shows as the task
        // name.
        this.name = name + (shouldFail ? " (F)" : "");
    }

    public void ExecuteTask(IProgress<float> progressor, CancellationToken cancellationToken)
    {
        float time = 0;
        while (time < waittime_ms)
        {
            cancellationToken.ThrowIfCancellationRequested(); //confirm we are actually cancelling!
            Thread.Sleep(10);
            time += 10;
            progressor.Report(Mathf.Clamp01(time / (float) waittime_ms));
        }
        
        // Checked again after the loop so that a cancel during the last sleep still ends as
        // cancellation rather than success or failure.
        cancellationToken.ThrowIfCancellationRequested();
        
        if(shouldFail)
            throw new ArgumentException($"Some random exception after {waittime_ms}");
    }

    public override string ToString()
    {
        return name;
    }
}
