/*
 * Owns a SetteEMezzoServer and a WarpConnector, created in Awake so other components can read them
 * from Start, and has the connector process its queue on a fixed interval.
 */
using UnityEngine;

public class sc_LocalPlayServer : MonoBehaviour {

    private const float QUEUE_PROCESS_INTERVAL = 0.8f;
    private SetteEMezzoServer server_;
    private WarpConnector warpConnector_;

    private float timer_queueDelay = 0f;

    public SetteEMezzoServer server { get { return server_; } }
    public WarpConnector warpConnector { get { return warpConnector_; } }

	void Awake() 
    {
        server_ = new SetteEMezzoServer();
        warpConnector_ = new WarpConnector();
	}

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        timer_queueDelay += Time.deltaTime;
        if (timer_queueDelay >= QUEUE_PROCESS_INTERVAL)
        {
            warpConnector_.ProcessQueue();
            // Resetting to zero drops any overshoot, so with 0.5 s frames the queue is processed
            // every 1.0 s rather than 0.8 s.
            timer_queueDelay = 0f;
        }
	}

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "server", true);
    }

    void OnDrawGizmosSelected()
    {

    }
}
