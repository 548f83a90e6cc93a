using System;
using System.Reflection;
using UnityEngine;

public class ChangeParameterByTime : MonoBehaviour {
    [Serializable]
    public abstract class CustomEvent<T> {
        public GameObject target;
        public UnityEngine.Object component; //The component which contains the field or property we want to animate..
        public string memberName; //the name of the field or property we want to animate..

        public float maxValue = 1.0f; //the scale of the animating value

        public bool enabled = true;

        public MemberTypes type;
        public AnimationCurve curve;

        private object[] obj = new object[1];
        private System.Reflection.MethodInfo method;
        private System.Reflection.FieldInfo field;
        private System.Reflection.PropertyInfo prop;

        protected Action<T> setter;
        protected T last = default;

        public abstract void Update(float deltaTime);


        public void Awake() {
            if (component == null)
                return;

            var cType = component.GetType();
            if (type == MemberTypes.Field) {
                field = cType.GetField(memberName);
                if (field != null)
                    setter = SetField;
            } else if (type == MemberTypes.Property) {
                prop = cType.GetProperty(memberName);
                if (prop != null)
                    setter = SetProperty;
            } else if (type == MemberTypes.Method) {
                method = cType.GetMethod(memberName);
                if (method != null)
                    setter = SetMethod;
            }

            if (setter == null) {
                Fenratro.Logger.LogError("Can't find method " + component.GetType().Name + "." + memberName + " from " + target.name + " !!");
            }
        }

        private void SetField(T value) {
            field.SetValue(component, value);
        }

        private void SetProperty(T value) {
            prop.SetValue(component, value, null);
        }

        private void SetMethod(T value) {
            obj[0] = value;
            method.Invoke(component, obj);
        }
    }

    [Serializable]
    public class CustomFloatEvent : CustomEvent<float> {
        public override void Update(float deltaTime) {
            if (setter == null)
                return;

            float current = curve.Evaluate(deltaTime) * maxValue;

            if (current != last) {
                setter(current);
                last = current;
            }
        }
    }

    [Serializable]
    public class CustomBooleanEvent : CustomEvent<bool> {
        public override void Update(float deltaTime) {
            if (setter == null)
                return;

            bool current = curve.Evaluate(deltaTime) > 0.5f;

            if (current != last) {
                setter(current);
                last = current;
            }
        }
    }

    [Serializable]
    public class CustomColorEvent : CustomEvent<Color> {
        public Gradient gradient = new Gradient();
        public override void Update(float deltaTime) {
            if (setter == null)
                return;

            Color current = gradient.Evaluate(deltaTime * 0.0416666f);

            if (current != last) {
                setter(current);
                last = current;
            }
        }
    }

    [SerializeField] private TOD_Sky timer;
    [SerializeField] private EnviroSky enviroSky;

    [SerializeField] private float updatePeriod = 1.0f; //刷新的頻率

    [SerializeField] private CustomFloatEvent[] floatEvent;
    [SerializeField] private CustomBooleanEvent[] boolEvent;
    [SerializeField] private CustomColorEvent[] colorEvent;
    [SerializeField] private Gradient g;

    private float currentTime = 0;

    // Start is called before the first frame update
    void Start() {
        if (timer == null && enviroSky == null) {
            enabled = false;
        }

        for (int i = 0; i < floatEvent.Length; i++) {
            if (floatEvent[i].component) {
                floatEvent[i].Awake();
            } else {
                Fenratro.Logger.LogError($"缺少設定，請檢查 {nameof(ChangeParameterByTime)} 的 Inspector. OnFloatChange 第 {i + 1} 個");
            }
        }

        for (int i = 0; i < boolEvent.Length; i++) {
            if (boolEvent[i].component) {
                boolEvent[i].Awake();
            } else {
                Fenratro.Logger.LogError($"缺少設定，請檢查 {nameof(ChangeParameterByTime)} 的 Inspector. OnBooleanChange 第 {i + 1} 個");
            }
        }

        for (int i = 0; i < colorEvent.Length; i++) {
            if (colorEvent[i].component) {
                colorEvent[i].Awake();
            } else {
                Fenratro.Logger.LogError($"缺少設定，請檢查 {nameof(ChangeParameterByTime)} 的 Inspector. OnColorChange 第 {i + 1} 個");
            }
        }
    }

    // Update is called once per frame
    void Update() {
        if (updatePeriod <= 0)
            return;

        currentTime += Time.deltaTime;

        if (currentTime < updatePeriod)
            return;

        currentTime = 0;

        var time = timer ? timer.Cycle.Hour : enviroSky.currentHour;

        for (int i = 0; i < floatEvent.Length; i++) {
            if (floatEvent[i].enabled)
                floatEvent[i].Update(time);
        }

        for (int i = 0; i < boolEvent.Length; i++) {
            if (boolEvent[i].enabled)
                boolEvent[i].Update(time);
        }

        for (int i = 0; i < colorEvent.Length; i++) {
            if (colorEvent[i].enabled)
                colorEvent[i].Update(time);
        }
    }
}
