// A stand-in for the Unity packages that the scripts use: UnityEngine.UI's Button, TextMeshPro's
// text and input field, Cinemachine's camera and UnityEngine.Networking's web request (over
// HttpClient). Not Unity's code.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action _listeners;

        public void AddListener(Action call) => _listeners += call;

        public void Invoke() => _listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private Action<T0> _listeners;

        public void AddListener(Action<T0> call) => _listeners += call;

        public void Invoke(T0 arg0) => _listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new();
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string _text = "";

        public UnityEvent<string> onValueChanged { get; } = new();

        /// <summary>
        /// Fires onValueChanged when the text changes.
        /// </summary>
        public string text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform LookAt { get; set; }
        public Transform Follow { get; set; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new();
        private readonly HttpRequestMessage _message;

        private UnityWebRequest(HttpRequestMessage message)
        {
            _message = message;
        }

        public enum Result
        {
            Success,
            ConnectionError,
            ProtocolError
        }

        /// <summary>
        /// Until Send finishes, result reads Success in this stub, because that is the enum's first
        /// member. Unity's Result also has InProgress and DataProcessingError, and it reports
        /// InProgress while the request is still running.
        /// </summary>
        public Result result { get; private set; }

        public DownloadHandler downloadHandler { get; } = new();

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(postData, Encoding.UTF8, contentType)
            });
        }

        public void SetRequestHeader(string name, string value) => _message.Headers.TryAddWithoutValidation(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest() => new(Send());

        private async Task Send()
        {
            try
            {
                using HttpResponseMessage response = await Client.SendAsync(_message).ConfigureAwait(false);
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (HttpRequestException)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose() => _message.Dispose();
    }

    public class UnityWebRequestAsyncOperation
    {
        private readonly Task _task;

        internal UnityWebRequestAsyncOperation(Task task)
        {
            _task = task;
        }

        public bool isDone => _task.IsCompleted;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
