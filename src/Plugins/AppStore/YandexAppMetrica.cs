/*
 * Declares a callback type that takes a YandexAppMetricaConfig, for handlers of configuration
 * updates.
 */
using UnityEngine;

public delegate void ConfigUpdateHandler(YandexAppMetricaConfig config);
