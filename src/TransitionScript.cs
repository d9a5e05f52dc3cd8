/*
 * Drives a circular screen wipe: each physics step eases a radius between just below zero and
 * maxRadius, and OnRenderImage passes it to a post-process material. Reaching the target can load
 * a queued scene once or quit the application; Reset queues a new transition and is ignored once a
 * quit is queued.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TransitionScript : MonoBehaviour
{
	[Header("material")]
    public Material PostProcessMat;

	[Header("transition")]
	public bool goIn;
	public float speedTarget;
	public float maxRadius;

	float radiusTarget;
	float radiusCur;
	float speedCur;

	float rMin;
	float rMax;

	bool loadedScene;

	[HideInInspector]
	public bool loadScene;
	string sceneToLoad;

	[HideInInspector]
	public int delayDur;
	[HideInInspector]
	public int delayLong;
	[HideInInspector]
	public int delayCounter;
	[HideInInspector]
	public int delayUse;

	float tt;

	bool doQuit;

	[HideInInspector]
	public bool done;

	bool didQuit;

	void Start()
	{
		rMin = -0.0125f;
		rMax = maxRadius;

		radiusCur = goIn ? rMax : rMin;
		speedCur = 0f;
		loadedScene = false;
		didQuit = false;

		delayDur = 30;
		delayLong = 240;
		delayCounter = 0;

		tt = 0f;
	}
	
    void Update()
    {
        // When the park starts closing, a one-time closing wipe at speed 1.25 ends in quitting;
        // didQuit prevents repeats.
        if (!didQuit && GameManager.instance.parkIsClosing)
        {
            Reset(true, 1.25f, false, "", true);
            didQuit = true;
        }
    }

    void FixedUpdate()
    {
        if (delayCounter >= delayUse)
		{
			radiusTarget = goIn ? rMin : rMax;
			// Speed eases toward speedTarget, so each transition starts slow from the zero speed
			// Reset sets.
			speedCur = Mathf.Lerp(speedCur, speedTarget, 0.5f*Time.deltaTime);

			if (!BasicFunctions.IsApproximately(radiusCur, radiusTarget, 0.00025f))
			{
                float tempSpeed = Mathf.Sign(radiusTarget - radiusCur) * (speedCur * Time.deltaTime);
                float tempDif = Mathf.Abs(radiusTarget - radiusCur);
                // Clamping stops overshoot: radius 0.3 heading for -0.0125 at speed 2 with a 0.02
                // step moves 0.04 to 0.26, and a step never passes the target.
                tempSpeed = Mathf.Clamp(tempSpeed, -tempDif, tempDif);
                radiusCur += tempSpeed;

                tt += 0.1f * Time.deltaTime;

				done = false;
			}
			else
			{
				tt = 0f;

				if (!doQuit)
				{
                    if (loadScene && !loadedScene)
                    {
                        SceneManager.LoadScene(sceneToLoad);
                        loadedScene = true;
                    }
                }
                else
                {
                    Application.Quit();
                }
				
				// done signals a finished transition but stays false while quitting.
				if (!doQuit)
				{
					done = true;
				}
				else
				{
					done = false;
				}
			}
		}
    }

	public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
		PostProcessMat.SetFloat("_CustomTime", tt);
		PostProcessMat.SetFloat("_CircleSize", radiusCur);
		Graphics.Blit(source, destination, PostProcessMat);
	}

	public void Reset(bool _goIn,float _speedTarget,bool _loadScene,string _sceneName,bool _quit)
    {
		if (!doQuit)
		{
			goIn = _goIn;
			speedTarget = _speedTarget;
			speedCur = 0f;
			loadedScene = false;
			loadScene = _loadScene;
			sceneToLoad = _sceneName;

			if (!_quit)
			{
				// A quit transition keeps the current delayCounter.
				delayCounter = 0;
			}

			done = false;
			doQuit = _quit;
		}
	}
}
