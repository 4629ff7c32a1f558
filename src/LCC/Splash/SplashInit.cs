/*
 * Plays a splash video while the next scene loads in the background, then switches scenes after a
 * minimum delay. Start begins the async load with activation held back, starts the delayed switch
 * task and prepares the video. The video's prepare callback plays it and shows the RawImage.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace DordaTra.LCC.Splash
{
    public class SplashInit : MonoBehaviour
    {
        [SerializeField] private string nextSceneName = "main";
        
        [SerializeField]
        private VideoPlayer player;
        
        [SerializeField]
        private RawImage m_RawImg;

        [SerializeField]
        private int splashMilliseconds; 

        private void Start()
        {
            AsyncOperation operation = LoadMain();
            operation.allowSceneActivation = false;  // 禁用自动切换
            GotoMainAsync(operation);  // 开启异步任务
            player.Prepare();
            player.prepareCompleted += VideoPlayerPrepareCompleted;
        }

        private void VideoPlayerPrepareCompleted(VideoPlayer source)
        {
            //视频准备完毕自动播放视频
            source.Play();
            m_RawImg.gameObject.SetActive(true);
        }
            
        private AsyncOperation LoadMain()
        {
            //通过SceneManager获取异步场景加载的操作句柄
            return SceneManager.LoadSceneAsync(nextSceneName);
        }
        
        /// <summary>
        /// Waits splashMilliseconds, then checks after each Task.Yield. Unity holds progress at 0.9
        /// while scene activation is disallowed, so reaching 0.9 means loading has finished and
        /// activation can be released. The loop ends when isDone becomes true after the switch.
        /// </summary>
        private async void GotoMainAsync(AsyncOperation operation)
        {
            await Task.Delay(splashMilliseconds);
            while (!operation.isDone)
            {
                Debugger.Log($"operation.progress {operation.progress.ToString()}");
                if (operation.progress >= 0.9f)
                {
                    operation.allowSceneActivation = true;  // 执行场景切换
                }
                await Task.Yield();
            }
        }
    }
}
