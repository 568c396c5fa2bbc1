/*
 * Beat clock whose measures advance with Time.time at the set BPM, four beats per measure,
 * starting at zero on Init.
 */
using UnityEngine;

/**
 * TestBeatProvider
 * 
 * IBeatProvider 테스트용 구현
 */
public class TestBeatProvider : IBeatProvider
{
    // timer
    float lastTime;

    // beat
    float measure;

    public TestBeatProvider ()
	{

	}

    public TestBeatProvider (float bpm)
    {
        Init(bpm);
    }
    
    public void Init(float bpm)
    {
        this.BPM = bpm;
        measure = 0;
        lastTime = Time.time;
    }

    public float GetStartMarginSec()
    {
        return 0.0f;
    }

    float GetDeltaTime()
    {
        var delta = Time.time - lastTime;
        lastTime = Time.time;
        return delta;
    }

    public float BPM { get; set; }

    public float GetCurMeasure()
    {
        // Adds the time elapsed since the previous call: at 120 BPM, 2 seconds add 2 / 60 × 120 /
        // 4 = 1 measure. Repeated calls within one frame add nothing, since Time.time stays fixed.
        measure += (GetDeltaTime() / 60.0f) * BPM / 4.0f;
        return measure;
    }
}
