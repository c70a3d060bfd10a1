/*
 * Stand-in for the device's SUSI 4 native library (Susi4.dll), so that the library runs without
 * the hardware. The controls keep their state in memory for the life of the process; the readings
 * come from the process environment at each call, so that whoever runs the library plays the
 * hardware:
 *   SUSI4_VALUE_<id>             SusiBoardGetValue (read by strtoul base 0, so 0x01020003 works)
 *   SUSI4_STRING_<id>            SusiBoardGetStringA
 *   SUSI4_SMB_<id>_<addr>_<cmd>  SusiSMBReadWord
 * Every call returns 0 for success; a missing or empty reading, or an id outside the tables,
 * gives a nonzero status.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SUSI_FAILED 1u

static uint32_t components[16];
static uint32_t leds[16];
static uint32_t touchpadButtons[64][4];

static const char *reading(const char *name)
{
	const char *text = getenv(name);
	return text != NULL && text[0] != '\0' ? text : NULL;
}

uint32_t SusiLibInitialize(void)
{
	return 0;
}

uint32_t SusiLibUninitialize(void)
{
	return 0;
}

uint32_t SusiComponentGetCtrl(uint32_t id, uint32_t *ctrl)
{
	if (id >= 16)
		return SUSI_FAILED;
	*ctrl = components[id];
	return 0;
}

uint32_t SusiComponentSetCtrl(uint32_t id, uint32_t ctrl)
{
	if (id >= 16)
		return SUSI_FAILED;
	components[id] = ctrl;
	return 0;
}

uint32_t SusiLedGetIntensity(uint32_t id, uint32_t *intensity)
{
	if (id >= 16)
		return SUSI_FAILED;
	*intensity = leds[id];
	return 0;
}

uint32_t SusiLedSetIntensity(uint32_t id, uint32_t intensity)
{
	if (id >= 16 || intensity > 100)
		return SUSI_FAILED;
	leds[id] = intensity;
	return 0;
}

uint32_t SusiTouchpadBtnGetCtrl(uint32_t touchpadId, uint32_t buttonId, uint32_t *ctrl)
{
	if (touchpadId >= 64 || buttonId >= 4)
		return SUSI_FAILED;
	*ctrl = touchpadButtons[touchpadId][buttonId];
	return 0;
}

uint32_t SusiTouchpadBtnSetCtrl(uint32_t touchpadId, uint32_t buttonId, uint32_t ctrl)
{
	if (touchpadId >= 64 || buttonId >= 4)
		return SUSI_FAILED;
	touchpadButtons[touchpadId][buttonId] = ctrl;
	return 0;
}

uint32_t SusiBoardGetValue(uint32_t id, uint32_t *value)
{
	char name[32];
	snprintf(name, sizeof name, "SUSI4_VALUE_%u", id);
	const char *text = reading(name);
	if (text == NULL)
		return SUSI_FAILED;
	*value = (uint32_t) strtoul(text, NULL, 0);
	return 0;
}

uint32_t SusiBoardGetStringA(uint32_t id, char *value, uint32_t *bufLen)
{
	char name[32];
	snprintf(name, sizeof name, "SUSI4_STRING_%u", id);
	const char *text = reading(name);
	if (text == NULL)
		return SUSI_FAILED;
	size_t length = strlen(text);
	if (*bufLen > 0)
		snprintf(value, *bufLen, "%s", text);
	*bufLen = (uint32_t) length + 1;
	return 0;
}

uint32_t SusiSMBReadWord(uint32_t id, uint8_t addr, uint8_t cmd, uint16_t *value)
{
	char name[48];
	snprintf(name, sizeof name, "SUSI4_SMB_%u_%u_%u", id, (unsigned) addr, (unsigned) cmd);
	const char *text = reading(name);
	if (text == NULL)
		return SUSI_FAILED;
	*value = (uint16_t) strtoul(text, NULL, 0);
	return 0;
}
