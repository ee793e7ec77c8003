// stdafx.h: the include file for the standard system include files.
#pragma once
